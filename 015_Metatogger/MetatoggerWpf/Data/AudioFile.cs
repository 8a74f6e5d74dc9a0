using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using Metatogger.Business;

namespace Metatogger.Data
{
	/// <summary>
	/// An audio file in the list. Each registered tag is a dependency property named after the tag (the grid binds to it)
	/// with a Has{TAG}Changed property beside it; the indexer gives a tag's value as it is in the file (its previous value).
	/// Tags hold their first value in the property and all values in the tag store.
	/// </summary>
	public partial class AudioFile : DependencyObject, INotifyPropertyChanged
	{
		#region Tag registration

		private static readonly Dictionary<string, DependencyPropertiesRepository> registeredTags = new(StringComparer.Ordinal);

		// A dependency property cannot be unregistered: a tag registered again gets its properties back.
		private static readonly Dictionary<string, DependencyPropertiesRepository> allTagProperties = new(StringComparer.Ordinal);

		public static IDictionary<string, DependencyPropertiesRepository> DependencyPropertiesTags => registeredTags;

		public static event EventHandler<TagEventArgs> TagRegistered;

		public static event EventHandler<TagEventArgs> TagUnregistered;

		/// <summary>
		/// Adds a tag (upper case, as TagNormalizer gives it) to the properties of every file; false when it already was.
		/// </summary>
		public static bool RegisterTag(string tag)
		{
			if (registeredTags.ContainsKey(tag))
				return false;

			if (!allTagProperties.TryGetValue(tag, out DependencyPropertiesRepository repository))
			{
				repository = new DependencyPropertiesRepository(
					DependencyProperty.Register(tag, typeof(string), typeof(AudioFile), new PropertyMetadata(null, OnTagPropertyChanged)),
					DependencyProperty.Register($"Has{tag}Changed", typeof(bool), typeof(AudioFile), new PropertyMetadata(false)));
				allTagProperties.Add(tag, repository);
			}

			registeredTags.Add(tag, repository);
			TagRegistered?.Invoke(null, new TagEventArgs(tag));
			return true;
		}

		public static void UnregisterTag(string tag)
		{
			if (registeredTags.Remove(tag))
				TagUnregistered?.Invoke(null, new TagEventArgs(tag));
		}

		#endregion

		#region Fixed properties

		public static readonly DependencyProperty XProperty =
			DependencyProperty.Register(nameof(X), typeof(bool), typeof(AudioFile), new PropertyMetadata(true, OnFixedPropertyChanged));

		public static readonly DependencyProperty HasChangesProperty =
			DependencyProperty.Register(nameof(HasChanges), typeof(bool), typeof(AudioFile), new PropertyMetadata(false));

		public static readonly DependencyProperty InputFilenameProperty =
			DependencyProperty.Register(nameof(InputFilename), typeof(string), typeof(AudioFile));

		public static readonly DependencyProperty InputPathProperty =
			DependencyProperty.Register(nameof(InputPath), typeof(string), typeof(AudioFile));

		public static readonly DependencyProperty OutputFilenameProperty =
			DependencyProperty.Register(nameof(OutputFilename), typeof(string), typeof(AudioFile), new PropertyMetadata(null, OnFixedPropertyChanged));

		public static readonly DependencyProperty OutputPathProperty =
			DependencyProperty.Register(nameof(OutputPath), typeof(string), typeof(AudioFile), new PropertyMetadata(null, OnFixedPropertyChanged));

		public static readonly DependencyProperty SimilarityGroupIdProperty =
			DependencyProperty.Register(nameof(SimilarityGroupId), typeof(int), typeof(AudioFile), new PropertyMetadata(-1));

		/// <summary>
		/// Checked: the operations on "checked files" take it.
		/// </summary>
		public bool X
		{
			get => (bool)GetValue(XProperty);
			set => SetValue(XProperty, value);
		}

		public bool HasChanges
		{
			get => (bool)GetValue(HasChangesProperty);
			private set => SetValue(HasChangesProperty, value);
		}

		public string InputFilename
		{
			get => (string)GetValue(InputFilenameProperty);
			private set => SetValue(InputFilenameProperty, value);
		}

		/// <summary>
		/// Folder of the file.
		/// </summary>
		public string InputPath
		{
			get => (string)GetValue(InputPathProperty);
			private set => SetValue(InputPathProperty, value);
		}

		/// <summary>
		/// File name the file gets when saved (a rename).
		/// </summary>
		public string OutputFilename
		{
			get => (string)GetValue(OutputFilenameProperty);
			set => SetValue(OutputFilenameProperty, value);
		}

		/// <summary>
		/// Folder the file goes to when saved (a move, or a copy or link by OutputFileProcess).
		/// </summary>
		public string OutputPath
		{
			get => (string)GetValue(OutputPathProperty);
			set => SetValue(OutputPathProperty, value);
		}

		/// <summary>
		/// -1: not searched yet (or no fingerprint); 0: no duplicate; n: the group of duplicates it belongs to.
		/// </summary>
		public int SimilarityGroupId
		{
			get => (int)GetValue(SimilarityGroupIdProperty);
			set => SetValue(SimilarityGroupIdProperty, value);
		}

		public string FullPath => Path.Combine(InputPath, InputFilename);

		private bool isPlaying;

		public bool IsPlaying
		{
			get => isPlaying;
			set
			{
				isPlaying = value;
				OnPropertyChanged(nameof(IsPlaying));
			}
		}

		#endregion

		#region Tags

		// Values as read from the file, and as edited; a tag absent from a store has no value there.
		private readonly Dictionary<string, List<string>> originalTags = new(StringComparer.Ordinal);
		private readonly Dictionary<string, List<string>> tags = new(StringComparer.Ordinal);
		private bool updatingTagProperty;

		public AudioFile(string fullPath)
		{
			InputPath = Path.GetDirectoryName(fullPath);
			InputFilename = Path.GetFileName(fullPath);
			OutputPath = InputPath;
			OutputFilename = InputFilename;
		}

		/// <summary>
		/// The value a tag has in the file: what the cell shows as previous value.
		/// </summary>
		public string this[string tag] => originalTags.TryGetValue(tag, out List<string> values) ? values.FirstOrDefault() : null;

		/// <summary>
		/// Fills the tags as read from the file; they then count as unchanged.
		/// </summary>
		protected void LoadTags(IDictionary<string, List<string>> fileTags)
		{
			originalTags.Clear();
			tags.Clear();

			var invalidNames = new List<string>();
			var invalidChars = new HashSet<char>();

			foreach (KeyValuePair<string, List<string>> tag in fileTags)
			{
				string name = tag.Key.ToUpperInvariant();
				originalTags[name] = [.. tag.Value];
				tags[name] = [.. tag.Value];

				// A tag whose name cannot be a column is kept in the file but not shown; the open job reports it.
				if (TagNormalizer.ContainsInvalidChar(name, out char[] chars))
				{
					invalidNames.Add(name);
					invalidChars.UnionWith(chars);
				}
				else if (!registeredTags.ContainsKey(name))
				{
					RegisterTag(name);
				}
			}

			if (invalidNames.Count != 0)
				Messenger.Default.Send(new InvalidCharInTagException(this, invalidNames, [.. invalidChars]));

			foreach (KeyValuePair<string, DependencyPropertiesRepository> tag in registeredTags)
				SetTagProperty(tag.Value, GetFirstValue(tag.Key));

			RefreshChanges();
		}

		public string GetFirstValue(string tag) => tags.TryGetValue(tag, out List<string> values) ? values.FirstOrDefault() : null;

		public IReadOnlyList<string> GetValues(string tag) => tags.TryGetValue(tag, out List<string> values) ? values : [];

		/// <summary>
		/// Sets a tag to one value; null or empty removes it.
		/// </summary>
		public void SetTag(string tag, string value)
		{
			RegisterTag(tag);
			SetTagValues(tag, string.IsNullOrEmpty(value) ? [] : [value]);
		}

		private void SetTagValues(string tag, List<string> values)
		{
			List<string> previous = tags.TryGetValue(tag, out List<string> current) ? current : [];

			if (previous.SequenceEqual(values))
				return;

			HistoryManager.Instance.RecordTagChange(this, tag, previous, values);

			if (values.Count == 0)
				tags.Remove(tag);
			else
				tags[tag] = values;

			if (registeredTags.TryGetValue(tag, out DependencyPropertiesRepository repository))
				SetTagProperty(repository, values.FirstOrDefault());

			RefreshChanges();
		}

		/// <summary>
		/// Puts back all values of a tag (undo/redo).
		/// </summary>
		internal void RestoreTag(string tag, IReadOnlyList<string> values) => SetTagValues(tag, [.. values]);

		private void SetTagProperty(DependencyPropertiesRepository repository, string value)
		{
			updatingTagProperty = true;
			try
			{
				SetValue(repository.Property, value);
			}
			finally
			{
				updatingTagProperty = false;
			}
		}

		private static void OnTagPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var file = (AudioFile)d;

			if (file.updatingTagProperty)
				return;

			// An edit in the grid: the first value is replaced, the others stay.
			string tag = e.Property.Name;
			var value = (string)e.NewValue;
			List<string> values = [.. file.GetValues(tag)];

			if (string.IsNullOrEmpty(value))
				values.Clear();
			else if (values.Count == 0)
				values.Add(value);
			else
				values[0] = value;

			file.SetTagValues(tag, values);
		}

		private static void OnFixedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var file = (AudioFile)d;

			if (e.Property == XProperty)
				HistoryManager.Instance.RecordCheckChange(file, (bool)e.OldValue, (bool)e.NewValue);

			file.RefreshChanges();
		}

		public bool HasChange(string tag)
		{
			List<string> original = originalTags.TryGetValue(tag, out List<string> o) ? o : [];
			List<string> current = tags.TryGetValue(tag, out List<string> c) ? c : [];
			return !original.SequenceEqual(current);
		}

		private IEnumerable<string> ChangedTags => originalTags.Keys.Union(tags.Keys).Where(HasChange);

		private bool HasPathChange => OutputFilename != InputFilename || !string.Equals(OutputPath, InputPath, StringComparison.Ordinal);

		private void RefreshChanges()
		{
			foreach (KeyValuePair<string, DependencyPropertiesRepository> tag in registeredTags)
				SetValue(tag.Value.HasChangedProperty, HasChange(tag.Key));

			HasChanges = HasPathChange || ChangedTags.Any() || HasCoverChange;
		}

		public void RejectChanges()
		{
			foreach (string tag in ChangedTags.ToList())
				RejectChange(tag);

			OutputFilename = InputFilename;
			OutputPath = InputPath;
			RejectCoverChange();
		}

		public void RejectChange(string tag)
		{
			SetTagValues(tag, originalTags.TryGetValue(tag, out List<string> values) ? [.. values] : []);
		}

		/// <summary>
		/// The first value of each tag, with the stream facts under the extended metadata names.
		/// </summary>
		public Dictionary<string, string> GetAllFirstTagsWithExtendedMetadata()
		{
			Dictionary<string, string> result = tags.Where(t => t.Value.Count != 0).ToDictionary(t => t.Key, t => t.Value[0]);
			foreach (KeyValuePair<string, string> metadata in GetExtendedMetadata())
				result[metadata.Key] = metadata.Value;
			return result;
		}

		#endregion

		#region Session state

		public AudioFileState ToAudioFileState()
		{
			return new AudioFileState(FullPath)
			{
				Activated = X,
				ChangedTags = [.. ChangedTags.Select(tag => new TagState(tag, GetValues(tag)))]
			};
		}

		/// <summary>
		/// Puts back what a saved session held for this file: its check and its unsaved tag edits.
		/// </summary>
		public void InitializeFromAudioFileState(AudioFileState state)
		{
			X = state.Activated ?? true;

			foreach (TagState tag in state.ChangedTags ?? [])
			{
				RegisterTag(tag.Name);
				SetTagValues(tag.Name, tag.Values ?? []);
			}
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
