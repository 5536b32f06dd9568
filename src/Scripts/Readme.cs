using System;
using UnityEngine;

/// <summary>
/// The readme scriptable object.
/// </summary>
public class Readme : ScriptableObject
{
	/// <summary>
	/// The icon in the readme.
	/// </summary>
	public Texture2D icon;

	/// <summary>
	/// The title in the readme.
	/// </summary>
	public string title;

	/// <summary>
	/// The sections of the readme.
	/// </summary>
	public Section[] sections;

	/// <summary>
	/// Whether the readme has loaded the layout.
	/// </summary>
	public bool loadedLayout;

	/// <summary>
	/// The section of the readme.
	/// </summary>
	[Serializable]
	public class Section
	{
		/// <summary>
		/// The heading of the section.
		/// </summary>
		public string heading;

		/// <summary>
		/// The text of the section.
		/// </summary>
		public string text;

		/// <summary>
		/// The link text of the section.
		/// </summary>
		public string linkText;

		/// <summary>
		/// The URL of the section.
		/// </summary>
		public string url;
	}
}
