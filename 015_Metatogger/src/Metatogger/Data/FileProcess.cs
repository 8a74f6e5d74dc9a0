namespace Metatogger.Data
{
	/// <summary>
	/// Determines type of file process:
	/// <list type="table">
	/// <item>
	/// <description>Create a copy of file.</description>
	/// </item>
	/// <item>
	/// <description>Move file.</description>
	/// </item>
	/// <item>
	/// <description>Create symbolic link to file.</description>
	/// </item>
	/// <item>
	/// <description>Rename file.</description>
	/// </item>
	/// </list>
	/// </summary>
	public enum FileProcess
	{
		Copy,
		Move,
		SoftLink,
		Rename
	}
}
