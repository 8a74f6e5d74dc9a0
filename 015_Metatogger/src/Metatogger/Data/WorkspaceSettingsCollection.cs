/*
 * Keeps one shared, observable list of workspace settings that is loaded from the application
 * settings when the static instance is created. The constructor subscribes to NotifySaveSettings
 * messages, so any sender of that message makes the list write itself back as XML along with the
 * default workspace's name. DefaultWorkspace is kept pointing at a member: removing it picks
 * another item, and it is null only when the collection is empty.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;

using Metatogger.Data;

#endregion

namespace Metatogger.Data
{
	public class WorkspaceSettingsCollection: ObservableCollection<WorkspaceSettings>, INotifyPropertyChanged
	{
		static readonly WorkspaceSettingsCollection wsc = new WorkspaceSettingsCollection();
		
		
		#region Events and Methods
		
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String propertyName)
		{
			if (null != PropertyChanged)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		
		#endregion
		#region Properties
		
		public static WorkspaceSettingsCollection Instance { get { return wsc; }}
		
		WorkspaceSettings defaultWorkspace;
		public WorkspaceSettings DefaultWorkspace {
			get { return defaultWorkspace; }
			// A null assignment falls back to the first item, so the default is null only while
			// the collection is empty.
			set { defaultWorkspace = value ?? this.FirstOrDefault(); NotifyPropertyChanged("DefaultWorkspace"); }
		}
		
		#endregion
		#region Constructor
		
		private WorkspaceSettingsCollection(): base()
		{
			Messenger.Default.Register<NotifySaveSettings>(this, SaveSettings);
			LoadFromSettings();
		}
		
		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// The handler runs after the removal, so for [A, B] with A as default, removing A
			// makes B the default.
			if (e.Action == NotifyCollectionChangedAction.Remove) 
				if (e.OldItems.Contains(defaultWorkspace)) 
					DefaultWorkspace = null;
			
			base.OnCollectionChanged(e);
		}
		
		#endregion
		
		void LoadFromSettings()
		{
			// Returns early in the designer so stored settings are never read there.
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;
			
			var workspaces = XmlDataSerializer.Deserialize<List<WorkspaceSettings>>(Properties.Settings.Default.WorkspaceSettings);
			
			foreach (var ws in workspaces) Add(ws);
			
			// If no stored name matches, the setter falls back to the first loaded workspace.
			DefaultWorkspace = this.Where(ws => ws.Name == Properties.Settings.Default.DefaultWorkspace).FirstOrDefault();
		}
		
		void SaveSettings(NotifySaveSettings e)
		{
			Properties.Settings.Default.WorkspaceSettings = XmlDataSerializer.Serialize(this.ToList());
			// With no default, the previously stored name is left unchanged.
			if (defaultWorkspace != null)
				Properties.Settings.Default.DefaultWorkspace = defaultWorkspace.Name;
		}
	}
}
