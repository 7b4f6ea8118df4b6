using System;
using System.Collections.Generic;
using System.Globalization;

namespace RepGestionSQL
{
	/// <summary>
	/// Morceaux de requêtes SQL
	/// </summary>
	public static class StringSQL
	{
		/// <summary>
		/// Liste pour une clause IN : 1,2,3
		/// </summary>
		public static string GenerationIN(IEnumerable<int> valeurs) => string.Join(",", valeurs);

		/// <summary>
		/// The invariant culture keeps Gregorian years and ASCII digits whatever the machine
		/// culture.
		/// </summary>
		public static string FormatSQLDate(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	public static class FormatString
	{
		/// <summary>
		/// Met le libellé en forme : majuscule en tête
		/// </summary>
		public static string Style(string texte) => texte == "" ? texte : char.ToUpper(texte[0]) + texte.Substring(1);
	}

	public static class ProcedureFormatage
	{
		/// <summary>
		/// Code d'une pièce : préfixe, numéro, suffixe
		/// </summary>
		public static string PCode(string prefixe, string suffixe, long numero) => prefixe + numero + suffixe;
	}
}
