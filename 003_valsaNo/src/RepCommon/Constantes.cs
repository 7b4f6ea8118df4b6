using System;

namespace RepCommon
{
	/// <summary>
	/// Journaux comptables exportés
	/// </summary>
	public enum JournauxCompta
	{
		/// <summary>
		/// Exporter passes this member's name, via ToString, to the writers as the journal, so
		/// renaming it changes their output.
		/// </summary>
		JReglementClient
	}

	/// <summary>
	/// Ce à quoi un compte comptable (cpt_compte.lien) est lié
	/// </summary>
	public enum CptLien
	{
		PrincipalClient = 1,
		ReglementDivers = 2,
		CompteTVA = 3,
		CompteTVAMagasin = 4,
		FamilleTVAGroupeTaxe1 = 5
	}

	/// <summary>
	/// Sens d'un compte comptable (cpt_compte.sens)
	/// </summary>
	public enum CptSens
	{
		Debit = 1,
		Credit = 2
	}

	/// <summary>
	/// Sous-familles réservées
	/// </summary>
	public enum CstFamily
	{
		/// <summary>
		/// Article sans produit : les acomptes
		/// </summary>
		ArticleSP = 1
	}

	/// <summary>
	/// Drapeaux d'un mode de règlement (reglement.flag)
	/// </summary>
	[Flags]
	public enum ModeReg
	{
		/// <summary>
		/// Each value is a distinct bit, so several can be combined in one flag and tested with a
		/// mask.
		/// </summary>
		Remise = 0x80000,
		AvoirFinAnnee = 0x100000,
		RemSurPlafond = 0x200000,
		AvoirSurStock = 0x400000,
		Pertes = 0x800000
	}
}
