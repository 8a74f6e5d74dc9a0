using System.Collections.Generic;
using System.Linq;
using Metatogger.Data;

namespace Metatogger.Business;

/// <summary>
/// Undo and redo of edits on files (tag values, checks, covers). The changes made between StartAudioFileEdition and the matching
/// StopAudioFileEdition are one step; a change outside an edition is a step of its own.
/// </summary>
public sealed class HistoryManager
{
	public static HistoryManager Instance { get; } = new();

	private readonly Stack<List<Action<bool>>> undoSteps = new();
	private readonly Stack<List<Action<bool>>> redoSteps = new();
	private readonly Stack<(string Name, bool Recorded)> editions = new();
	private List<Action<bool>> currentStep;
	private bool replaying;

	private HistoryManager()
	{
	}

	public bool CanUndo => undoSteps.Count != 0 && editions.Count == 0;

	public bool CanRedo => redoSteps.Count != 0 && editions.Count == 0;

	/// <summary>
	/// Starts a step; with isRecorded false the changes until the matching stop are not undoable (cancel, save, open).
	/// </summary>
	public void StartAudioFileEdition(string name, bool isRecorded)
	{
		bool recorded = isRecorded && (editions.Count == 0 || editions.Peek().Recorded);
		editions.Push((name, recorded));
		if (editions.Count == 1)
			currentStep = [];
	}

	public void StopAudioFileEdition(string name)
	{
		if (editions.Count == 0 || editions.Peek().Name != name)
			throw new InvalidOperationException($"The edition {name} is not the one running.");

		editions.Pop();
		if (editions.Count == 0)
			Commit();
	}

	internal void RecordTagChange(AudioFile file, string tag, IReadOnlyList<string> oldValues, IReadOnlyList<string> newValues)
	{
		List<string> before = [.. oldValues], after = [.. newValues];
		Record(undo => file.RestoreTag(tag, undo ? before : after));
	}

	internal void RecordCheckChange(AudioFile file, bool oldValue, bool newValue)
	{
		Record(undo => file.X = undo ? oldValue : newValue);
	}

	internal void RecordCoverChange(AudioFile file, Cover oldValue, Cover newValue)
	{
		Record(undo => file.Cover = undo ? oldValue : newValue);
	}

	private void Record(Action<bool> change)
	{
		if (replaying)
			return;

		if (editions.Count == 0)
		{
			currentStep = [change];
			Commit();
		}
		else if (editions.Peek().Recorded)
		{
			currentStep.Add(change);
		}
	}

	private void Commit()
	{
		if (currentStep is { Count: > 0 })
		{
			undoSteps.Push(currentStep);
			redoSteps.Clear();
		}
		currentStep = null;
	}

	public void Undo() => Replay(undoSteps, redoSteps, undo: true);

	public void Redo() => Replay(redoSteps, undoSteps, undo: false);

	private void Replay(Stack<List<Action<bool>>> from, Stack<List<Action<bool>>> to, bool undo)
	{
		if (from.Count == 0)
			return;

		List<Action<bool>> step = from.Pop();
		replaying = true;
		try
		{
			foreach (Action<bool> change in undo ? Enumerable.Reverse(step) : step)
				change(undo);
		}
		finally
		{
			replaying = false;
		}
		to.Push(step);
	}
}
