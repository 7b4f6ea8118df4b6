using System;
using System.Collections.Generic;

namespace valsaNo
{
	/// <summary>
	/// Any value other than EBP or QuadraCOMPTA is written by SQLWriteNormal, the default branch of
	/// Exporter.
	/// </summary>
	internal enum FormatCompta
	{
		Normal,
		EBP,
		QuadraCOMPTA
	}

	/// <summary>
	/// Arguments d'un export comptable
	/// </summary>
	internal class CronArgsCompta
	{
		public FormatCompta Format = FormatCompta.Normal;
		/// <summary>
		/// Fichier produit
		/// </summary>
		public string Fichier;
		public List<int> ListeMagasin = new List<int>();
		/// <summary>
		/// Une écriture par vente (libellés courts) au lieu d'une par ticket
		/// </summary>
		public bool EntVte;
		/// <summary>
		/// Exporte à nouveau les ventes de DateDeb à DateFin, même déjà exportées
		/// </summary>
		public bool ForceExport;
		/// <summary>
		/// Only the du= option sets this, and it also sets ForceExport. The au= option sets DateFin
		/// alone.
		/// </summary>
		public DateTime DateDeb;
		public DateTime DateFin;
		/// <summary>
		/// Inclut les factures clients brouillons
		/// </summary>
		public bool IncludeFCJRegl;
		public string FormatDate = "dd/MM/yyyy";
		public string Monnaies = "EUR";
	}

	internal class LocalComportement
	{
		/// <summary>
		/// Remise active : ses règlements partent au premier jour d'activation
		/// </summary>
		public bool RbRemise;
		public DateTime DateDActivation;
		public int TailleDecimal = 2;
	}

	internal class UserParams
	{
		public LocalComportement LocalComportement = new LocalComportement();
	}

	/// <summary>
	/// Données d'un export : ses arguments et les ventes exportées ("v-" + no_entvte)
	/// </summary>
	internal class Data
	{
		public CronArgsCompta CronArgsCompta = new CronArgsCompta();
		public UserParams UserParams = new UserParams();
		/// <summary>
		/// Keys must start with a two-character prefix, because Exporter drops the first two
		/// characters to get no_entvte.
		/// </summary>
		public Dictionary<string, bool> DicEnt = new Dictionary<string, bool>();
	}
}
