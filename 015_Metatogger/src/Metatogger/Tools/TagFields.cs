/*
 * Groups tag fields into two lists built once from the catalog's common and uncommon descriptors,
 * plus a User list for tags registered on AudioFile that the catalog does not know. Attach
 * subscribes to AudioFile's static registration events and resyncs the User list. Detach
 * unsubscribes, and the attached flag turns repeated calls of either into no-ops.
 */
using Metatogger.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Metatogger.Tools
{
	public sealed class TagFields
	{
		public ObservableCollection<TagField> Common { get; } = new(TagCatalog.CommonTagDescriptors.Select(tag => new TagField(tag)));
		public ObservableCollection<TagField> Uncommon { get; } = new(TagCatalog.UncommonTagDescriptors.Select(tag => new TagField(tag)));
		public ObservableCollection<TagField> User { get; } = [];
		/// <summary>
		/// Concatenated lazily on each enumeration, so it reflects the current User contents.
		/// </summary>
		public IEnumerable<TagField> All => Common.Concat(Uncommon).Concat(User);

		private bool attached;

		public void Attach()
		{
			if (attached)
				return;

			AudioFile.TagRegistered += TagRegistered;
			AudioFile.TagUnregistered += TagUnregistered;
			attached = true;
			RefreshUserTags();
		}

		public void Detach()
		{
			if (!attached)
				return;

			AudioFile.TagRegistered -= TagRegistered;
			AudioFile.TagUnregistered -= TagUnregistered;
			attached = false;
		}

		public void RefreshUserTags()
		{
			// User tags are registered names with no catalog entry.
			string[] userTagNames = [.. AudioFile.DependencyPropertiesTags.Keys.Where(name => TagCatalog.Find(name) is null)];

			// ToList snapshots the stale fields so removing them does not change User while it is
			// being enumerated.
			foreach (TagField @field in User.Where(field => !userTagNames.Contains(field.Descriptor.Name)).ToList())
				RemoveUserTag(@field);

			// AddUserTag skips names already present, so existing fields keep their value and
			// selection.
			foreach (string name in userTagNames)
				AddUserTag(name);
		}

		private void TagRegistered(object? sender, TagEventArgs e) => AddUserTag(e.Tag);

		private void TagUnregistered(object? sender, TagEventArgs e)
		{
			TagField? @field = User.FirstOrDefault(field => field.Descriptor.Name == e.Tag);
			if (@field is not null)
				RemoveUserTag(@field);
		}

		private void RemoveUserTag(TagField @field)
		{
			if (!User.Remove(@field))
				return;

			// Removing a selected field changes the selection, so commands are re-evaluated as
			// when IsSelected changes.
			if (@field.IsSelected)
				CommandManager.InvalidateRequerySuggested();
		}

		private void AddUserTag(string name)
		{
			// Catalog names and duplicates are ignored, so each name appears at most once in User.
			if (TagCatalog.Find(name) is null && User.All(field => field.Descriptor.Name != name))
				User.Add(new TagField(TagCatalog.ForName(name)));
		}
	}
}
