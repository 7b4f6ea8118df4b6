using System;
using System.Reflection;

namespace LoadResources
{
	/// <summary>
	/// Textes du produit : le pack de langue est le français des sources, rendu tel quel
	/// </summary>
	public static class LoadPack
	{
		public static string ProductName => "Polaris";

		/// <summary>
		/// Returns the text unchanged, so every format string is shown exactly as written.
		/// </summary>
		public static string Translate(string text) => text;

		public static string StringFormat(string format, params object[] args) => string.Format(Translate(format), args);

		/// <summary>
		/// Uses this assembly's version when GetEntryAssembly returns null.
		/// </summary>
		public static string ProductVersionToString() => (Assembly.GetEntryAssembly() ?? typeof(LoadPack).Assembly).GetName().Version.ToString();
	}

	/// <summary>
	/// Exception dont le message est un texte traduit et formaté
	/// </summary>
	public class LException : Exception
	{
		public LException(Exception inner, string format, params object[] args) : base(LoadPack.StringFormat(format, args), inner) { }
	}
}
