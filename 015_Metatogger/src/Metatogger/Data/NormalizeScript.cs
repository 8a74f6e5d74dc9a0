using System;

namespace Metatogger.Data
{
	/// <summary>
	/// Named text-cleanup script. ToString returns Name, so anything that formats the object shows
	/// the name. Name stays null when the parameterless constructor is used and nothing sets it.
	/// </summary>
	[Serializable]
	public class NormalizeScript
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NormalizeScript"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="script">The script.</param>
		public NormalizeScript(string name, string script)
		{
			this.Name   = name;
			this.Script = script;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NormalizeScript"/> class.
		/// </summary>
		public NormalizeScript()
		{
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the script.
		/// </summary>
		/// <value>
		/// The script.
		/// </value>
		public string Script
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="NormalizeScript"/> is fixed.
		/// </summary>
		/// <value>
		///   <c>true</c> if fixed; otherwise, <c>false</c>.
		/// </value>
		public bool Fixed
		{
			get;
			set;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// Returns null when Name was never set.
			return Name;
		}
	}
}
