/*
 * Declares the three message categories, numbered one to three, for other code.
 */
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace Editor
{
	internal sealed class modMain
	{
		public enum MessageType
		{
			AsUsual = 1,
			Success = 2,
			Failure = 3
		}
	}
}
