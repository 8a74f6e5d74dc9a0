/*
 * Tests the Join tab, the trace pane and MPGhandler's own join and info calls. The handler runs an
 * external tool and writes its command line and output to the form's trace box, which the asserts
 * then search. The Shared.Form getter clears the trace each time it is read, so these checks see
 * only the current test's text. The list tests press toolbar buttons through ToolBar.OnButtonClick
 * and check the join list after each step.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Editor.Tests
{
	public class JoinAndTraceTests
	{
		private static frmMain JoinTab()
		{
			frmMain form = Shared.Form;
			form.mainTabs.SelectedTab = form.tabJoin;
			// Lets the tab change be handled before the test touches the tab's controls.
			System.Windows.Forms.Application.DoEvents();
			return form;
		}

		private static string[] Items(ListView List)
		{
			return List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		[Fact]
		public void Join_TwoMpgFiles_WritesOneFileOfBothLengths()
		{
			frmMain form = Shared.Form;
			string a = Shared.Clip("a.mpg"), b = Shared.Clip("b.mpg");
			string output = Path.Combine(Shared.Dir, "joined.mpg");
			// Built directly with a reference to the form, so its trace output goes into the
			// form's trace box.
			AbstractMediaHandler handler = new MPGhandler(ref form, a);

			Assert.True(handler.Join(new[] { a, b }, output));
			// Two 4 s clips give about 8 s, measured with ffprobe.
			Assert.InRange(Shared.Duration(output), 7.5, 8.5);
			Assert.Contains("-j \"" + a + "\" \"" + b + "\"", form.rtfTrace.Text);
		}

		[Fact]
		public void ShowInformation_PutsToolOutputInTrace()
		{
			frmMain form = Shared.Form;
			AbstractMediaHandler handler = new MPGhandler(ref form, Shared.Clip("a.mpg"));

			handler.ShowInfo();

			Assert.Contains("Estimated Duration:", form.rtfTrace.Text);
		}

		[Fact]
		public void JoinTabInfo_ShowsOnlyTheSelectedFiles()
		{
			frmMain form = JoinTab();
			string a = Shared.Clip("a.mpg"), b = Shared.Clip("b.mpg");
			form.lvFiles.Items.Clear();
			form.lvFiles.Items.Add(a);
			// Only b is selected, so the info must cover b and leave a out.
			form.lvFiles.Items.Add(b).Selected = true;

			Shared.Click(form.tbJoin, form.cInfo);

			Assert.Contains("-i \"" + b + "\"", form.rtfTrace.Text);
			Assert.DoesNotContain("-i \"" + a + "\"", form.rtfTrace.Text);
			Assert.Contains("Estimated Duration:", form.rtfTrace.Text);
		}

		[Fact]
		public void JoinTabOpen_WithAutoDetect_FindsUpperCaseParts()
		{
			frmMain form = JoinTab();
			string dir = Directory.CreateDirectory(Path.Combine(Shared.Dir, "upper")).FullName;
			string first = Path.Combine(dir, "CAP1.MPG"), second = Path.Combine(dir, "CAP2.MPG");
			File.Copy(Shared.Clip("a.mpg"), first, true);
			File.Copy(Shared.Clip("b.mpg"), second, true);
			// CAB.MPG shares the name's start but has no number, and the expected list leaves it
			// out.
			File.Copy(Shared.Clip("b.mpg"), Path.Combine(dir, "CAB.MPG"), true);
			form.lvFiles.Items.Clear();
			form.chkAuto.Checked = true;

			Shared.ClosingBoxes(() => Shared.Click(form.tbJoin, form.cOpen), first);

			Assert.Equal(new[] { first, second }, Items(form.lvFiles));
		}

		[Fact]
		public void JoinListKeys_ActOnTheJoinListNotTheSegments()
		{
			frmMain form = JoinTab();
			form.lvPositions.Items.Clear();
			form.lvPositions.Items.Add("00:01.000").SubItems.Add("00:02.000");
			form.lvPositions.Items[0].Selected = true;
			form.lvFiles.Items.Clear();
			form.lvFiles.Items.Add("a.mpg").Selected = true;
			form.lvFiles.Items.Add("b.mpg");
			MethodInfo keyUp = typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic);

			foreach (Keys key in new[] { Keys.Control | Keys.C, Keys.Control | Keys.V, Keys.Right, Keys.Delete })
			{
				// Sends each key to the join list itself, not to the form.
				keyUp.Invoke(form.lvFiles, new object[] { new KeyEventArgs(key) });
			}

			Assert.Equal(new[] { "b.mpg" }, Items(form.lvFiles));
			Assert.Equal(new[] { "00:01.000" }, Items(form.lvPositions));
			// The segment row keeps its end, so Right did not tune it; only Delete changed
			// anything, by removing the selected a.mpg.
			Assert.Equal("00:02.000", form.lvPositions.Items[0].SubItems[1].Text);
		}

		[Fact]
		public void JoinList_UpDownSortRemoveClear()
		{
			frmMain form = JoinTab();
			ListView list = form.lvFiles;
			list.Items.Clear();
			foreach (string s in new[] { "c.mpg", "a.mpg", "d.mpg", "b.mpg", "e.mpg" })
			{
				list.Items.Add(s);
			}

			// A block of two moves up together, and a block at the top does not move.
			list.Items[2].Selected = true;
			list.Items[3].Selected = true;
			Shared.Click(form.tbJoin, form.cUp);
			// Selected d and b at 2 and 3 move up as a block: [c,a,d,b,e] becomes [c,d,b,a,e].
			Assert.Equal(new[] { "c.mpg", "d.mpg", "b.mpg", "a.mpg", "e.mpg" }, Items(list));
			Shared.Click(form.tbJoin, form.cUp);
			Shared.Click(form.tbJoin, form.cUp);
			// The first press moves the block to the top; the second leaves it there.
			Assert.Equal(new[] { "d.mpg", "b.mpg", "c.mpg", "a.mpg", "e.mpg" }, Items(list));

			// Two separate selections move down one place each.
			foreach (ListViewItem i in list.Items) i.Selected = false;
			list.Items[0].Selected = true;
			list.Items[2].Selected = true;
			Shared.Click(form.tbJoin, form.cDn);
			// In [d,b,c,a,e], d and c each move down one place, giving [b,d,a,c,e].
			Assert.Equal(new[] { "b.mpg", "d.mpg", "a.mpg", "c.mpg", "e.mpg" }, Items(list));

			Shared.Click(form.tbJoin, form.cSort);
			Assert.Equal(new[] { "a.mpg", "b.mpg", "c.mpg", "d.mpg", "e.mpg" }, Items(list));

			list.Items[1].Selected = true;
			list.Items[3].Selected = true;
			Shared.Click(form.tbJoin, form.cRemove);
			// Removes b and d, the rows selected at 1 and 3.
			Assert.Equal(new[] { "a.mpg", "c.mpg", "e.mpg" }, Items(list));

			Shared.Click(form.tbJoin, form.cClear);
			Assert.Empty(list.Items);
		}

		[Fact]
		public void ToolThatDoesNotStart_IsRetriedThenReported_AndJoinFails()
		{
			frmMain form = Shared.Form;
			string a = Shared.Clip("a.mpg");
			string output = Path.Combine(Shared.Dir, "never.mpg");
			AbstractMediaHandler handler = new MPGhandler(ref form, a);
			// A program name that cannot start, so every attempt to run the tool fails.
			handler.mConverter = "no-such-tool";
			bool joined = true;

			int boxes = Shared.ClosingBoxes(() => joined = handler.Join(new[] { a, a }, output));

			Assert.False(joined);
			// One box in all, although the start is retried.
			Assert.Equal(1, boxes);
			Assert.False(File.Exists(output));
		}

		[Fact]
		public void TraceClear_EmptiesTheTrace()
		{
			frmMain form = Shared.Form;
			// Puts text in the trace so that clearing it has something to remove.
			form.UpdateRTF("some output", modMain.MessageType.Failure);

			Shared.Click(form.tbTrace, form.tcClearTrace);

			Assert.Equal("", form.rtfTrace.Text);
		}
	}
}
