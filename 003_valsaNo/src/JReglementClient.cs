/*
 * Exports the customer-payment journal. SQLLecture builds one SQL query that returns, for each
 * closed sale, three kinds of row: client-account lines, payment-account lines and VAT lines. Each
 * result row then goes through one of three writers: SQLWriteNormal makes a semicolon-separated
 * line, SQLWriteEBP a comma-separated line and SQLWriteQuadraCOMPTA a fixed-width line. All three
 * read the same twelve columns by position, so the column order of SQLLecture is what ties them
 * together. Each writer also registers the row's sale header in the shared _Data.DicEnt.
 * SQLWriteEBP and SQLWriteQuadraCOMPTA use the inherited MaxType and the caller's CptLine, and
 * they depend on the ORDER BY of the query to know when to reset that counter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LoadResources;
using logger;
using RepCommon;
using RepGestionSQL;
using System.Text;
using TemplateObjet.API;

namespace valsaNo
{
	/// <summary>
	/// Supplies the journal-specific query and row writers to ExportJournal; _Data, _Format and
	/// MaxType used below are not declared here and come from that base class.
	/// </summary>
	internal class JReglementClient : ExportJournal
	{
		/// <summary>
		/// Tells the base class which journal this exporter produces.
		/// </summary>
		protected override JournauxCompta JournauxCompta
		{
			get => JournauxCompta.JReglementClient;
		}

		/// <summary>
		/// Only forwards Data to the base class constructor.
		/// </summary>
		public JReglementClient(Data Data) : base(Data) { }

		/// <summary>
		/// Builds four SELECTs joined by UNION ALL inside parentheses, followed by one ORDER BY
		/// over the whole union. The columns are, by position: 0 row type ('1' client, '3' VAT, '2'
		/// payment), 1 sale date, 2 store code, 3 till modulo 100, 4 n_debit or 0, 5 account as
		/// 'number|label', 6 amount, 7 no_entvte, 8 payment type, 9 payment label, 10 store account
		/// with lien 0, 11 code. The writers read these positions, so every branch must keep them
		/// aligned.
		/// </summary>
		protected override string SQLLecture()
		{
			StringBuilder query = new StringBuilder();

			query.Append("(");
			query.Append("SELECT ");
			// Type codes are text: the writers compare them as strings and the ORDER BY sorts them
			// as text, so within a group '1' rows come before '2' rows, and '2' rows before '3'
			// rows.
			query.Append("'1' As type, "); // RG
			query.Append("e.date_vte, ");  // e.date_vte	 // 1
			query.Append("m.code_magasin, ");
			// Modulo 100 keeps the last two digits of the till number, so 1203 becomes 3. The same
			// expression is repeated in WHERE, GROUP BY and ORDER BY.
			query.Append("e.caisse % 100 as caisse, ");	// 3
			// When EntVte is set, the lines of a sale are not split by debit number: column 4
			// becomes a literal 0, and n_debit is left out of GROUP BY and ORDER BY.
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("l.n_debit, "); // 4
			else
				query.Append("0, ");

			// The client account is found through nested COALESCE, in this order: the member's
			// account for the store, then for the company; the client family's account for the
			// store, then for the company; then the principal client account (no member, no
			// family) for the store, then for the company. If none is found the result is '',
			// which the writers turn into an error. Quarantined accounts are skipped at every
			// level.
			query.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE me.no_membre = cc1.no_membre AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), "); // 5
			query.Append("COALESCE((SELECT addstr(cc1_2.compte, '|', cc1_2.libelle) FROM cpt_compte AS cc1_2 WHERE me.no_membre = cc1_2.no_membre AND cc1_2.no_societe = m.no_societe AND cc1_2.quarantaine = 0), "); // 5
			query.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE me.no_familleclient = cc2.no_familleclient AND cc2.no_magasin = m.no_magasin AND cc2.quarantaine = 0), "); // 5
			query.Append("COALESCE((SELECT addstr(cc2_2.compte, '|', cc2_2.libelle) FROM cpt_compte AS cc2_2 WHERE me.no_familleclient = cc2_2.no_familleclient AND cc2_2.no_societe = m.no_societe AND cc2_2.quarantaine = 0), "); // 5
			query.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_familleclient IS null AND cc3.no_membre IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", (int)CptLien.PrincipalClient);
			query.AppendFormat("COALESCE((SELECT addstr(cc3_2.compte, '|', cc3_2.libelle) FROM cpt_compte AS cc3_2 WHERE cc3_2.no_familleclient IS null AND cc3_2.no_membre IS null AND cc3_2.lien = {0} AND cc3_2.no_societe = m.no_societe AND cc3_2.quarantaine = 0), '')))))), ", (int)CptLien.PrincipalClient);


			// The amount is the payment minus the VAT of its voucher. The bon's infotva JSON array
			// is expanded and its MontantTVA values are summed. That sum is subtracted with the
			// payment's sign, so the result moves toward zero. Example: rg -50 with 8 of VAT gives
			// -50 - (-1)*8 = -42. A payment without a bon subtracts 0 and keeps the full rg.
			query.Append("SUM(mr.rg - sign(mr.rg) * COALESCE((SELECT SUM(COALESCE((elem->>'MontantTVA')::numeric, 0)) AS total_montanttva FROM bon as b1, LATERAL jsonb_array_elements(b1.infotva::jsonb) AS elem WHERE b1.no_bon = b.no_bon), 0)), "); // 6
			query.Append("e.no_entvte, ");
			query.Append("'', "); // r.type_reg
			query.Append("'', "); // libelle règlement
			// Column 10 is the store's account with lien 0. It is copied unchanged into the last
			// field of the SQLWriteNormal and SQLWriteEBP lines.
			query.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), '')"); // 10: Numéro de compte client.
			query.Append(", '' "); // 11: code règlement
			query.Append("FROM modreg AS mr ");
			// The LEFT JOINs keep payments that have no bon or member. The WHERE tests on e and r
			// still drop rows whose sale or payment mode is missing, because a comparison with
			// NULL is never true.
			query.Append("LEFT JOIN bon AS b USING(no_bon) ");
			query.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
			query.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			query.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			query.Append("LEFT JOIN carte AS c ON(l.no_carte = c.no_carte) ");
			query.Append("LEFT JOIN membre AS me ON(me.no_membre = c.no_membre) ");
			query.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
			// PostgreSQL keeps the sign of the dividend in %, so the >= 0 test excludes negative
			// till numbers. Only closed, non-quarantined sales of the listed stores pass.
			query.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			query.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			// ForceExport re-reads an inclusive date range whether or not the sales were already
			// exported. Otherwise only sales with compta = false are taken. Each branch repeats
			// this switch, so all four branches select the same sales.
			if (_Data.CronArgsCompta.ForceExport)
			{
				query.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			}
			else
				query.Append("AND e.compta = false ");

			// On exclut les FC brouillons
			if (!_Data.CronArgsCompta.IncludeFCJRegl)
				query.Append("AND (l.typevente & 1) != 1 ");
			// Si c'est la remise, on envoie les réglements au premier jour d'activation
			query.AppendFormat("AND r.flag & {0} != {1} ", (int)RepCommon.ModeReg.Remise, (int)RepCommon.ModeReg.Remise);
			// With RbRemise, a sale dated on or after the activation date is kept only if its mode
			// flag, masked by the literal, differs from AvoirFinAnnee | RemSurPlafond |
			// AvoirSurStock. Sales dated before the activation date are kept whatever their flag.
			if (_Data.UserParams.LocalComportement.RbRemise)
				query.AppendFormat(" AND (e.date_vte < '{0}' OR r.flag & {1} != {2})",
					StringSQL.FormatSQLDate(_Data.UserParams.LocalComportement.DateDActivation.Date),
					133693440,
					(int)(RepCommon.ModeReg.AvoirFinAnnee | RepCommon.ModeReg.RemSurPlafond | RepCommon.ModeReg.AvoirSurStock));
			// This separator is needed because the optional filter above ends without a trailing
			// space.
			query.Append(" ");
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, ");
			else
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, ");
			// Without EntVte, each payment row stays in its own group through mr.no_modreg. The
			// exception is when its flag masked by the literal equals ModeReg.Pertes: those rows
			// share group 0 and are summed together.
			if (!_Data.CronArgsCompta.EntVte)
				query.AppendFormat("CASE WHEN r.flag & {0} != {1} THEN mr.no_modreg ELSE 0 END, ", 133693440, (int)RepCommon.ModeReg.Pertes);
			// The GROUP BY repeats the column-5 expression word for word. PostgreSQL requires a
			// selected non-aggregated expression to match a grouping expression, so any edit to
			// the account lookup in the SELECT must be copied here as well.
			query.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE me.no_membre = cc1.no_membre AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), "); // 5
			query.Append("COALESCE((SELECT addstr(cc1_2.compte, '|', cc1_2.libelle) FROM cpt_compte AS cc1_2 WHERE me.no_membre = cc1_2.no_membre AND cc1_2.no_societe = m.no_societe AND cc1_2.quarantaine = 0), "); // 5
			query.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE me.no_familleclient = cc2.no_familleclient AND cc2.no_magasin = m.no_magasin AND cc2.quarantaine = 0), "); // 5
			query.Append("COALESCE((SELECT addstr(cc2_2.compte, '|', cc2_2.libelle) FROM cpt_compte AS cc2_2 WHERE me.no_familleclient = cc2_2.no_familleclient AND cc2_2.no_societe = m.no_societe AND cc2_2.quarantaine = 0), "); // 5
			query.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_familleclient IS null AND cc3.no_membre IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", (int)CptLien.PrincipalClient);
			query.AppendFormat("COALESCE((SELECT addstr(cc3_2.compte, '|', cc3_2.libelle) FROM cpt_compte AS cc3_2 WHERE cc3_2.no_familleclient IS null AND cc3_2.no_membre IS null AND cc3_2.lien = {0} AND cc3_2.no_societe = m.no_societe AND cc3_2.quarantaine = 0), ''))))))", (int)CptLien.PrincipalClient);


			// UNION ALL keeps identical rows. A plain UNION would merge two equal lines and lose
			// one of the amounts.
			query.Append(" UNION ALL ");

			// TVA sur FC TTC
			query.Append("SELECT ");
			// This VAT branch covers detail lines that have no code and belong to sub-family
			// ArticleSP. The account is looked up in this order: an acompte-VAT credit account of
			// the store, then of the company; then a non-acompte credit account linked to
			// FamilleTVAGroupeTaxe1, for the store, then the company; otherwise ''.
			query.Append("'3' As type, "); // RG
			query.Append("e.date_vte, ");  // e.date_vte	 // 1
			query.Append("m.code_magasin, ");
			query.Append("e.caisse % 100 as caisse, ");  // 3
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("l.n_debit, "); // 4
			else
				query.Append("0, ");
			query.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE ((d.no_sous_famille = {2} and cc1.cpt_acomptetva and cc1.no_groupe_taxe is null)) AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CptSens.Credit, (int)CptLien.CompteTVA, (int)CstFamily.ArticleSP);	// 5
			query.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE ((d.no_sous_famille = {2} and  cc2.cpt_acomptetva and cc2.no_groupe_taxe is null)) AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CptSens.Credit, (int)CptLien.CompteTVAMagasin, (int)CstFamily.ArticleSP);	// 5
			query.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_groupe_taxe IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0 and not COALESCE(cc3.cpt_acomptetva, false)), ", (int)CptLien.FamilleTVAGroupeTaxe1, (int)CptSens.Credit);									// 5+1
			query.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_groupe_taxe IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0 and not COALESCE(cc4.cpt_acomptetva, false)), '')))), ", (int)CptLien.FamilleTVAGroupeTaxe1, (int)CptSens.Credit);													// 5+1


			// Sums d.tva as stored, giving one row per sale, d.taxe1 value and account.
			query.Append("SUM(d.tva),");
			query.Append("e.no_entvte, ");
			query.Append("'', "); // r.type_reg
			query.Append("'', "); // libelle r.type_reg
			// Unlike the client and payment branches, this store-account lookup excludes
			// acompte-VAT accounts.
			query.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0 and not COALESCE(cc1.cpt_acomptetva, false)), ''), "); // 9
			query.Append("'' "); // 10
			query.Append("FROM detvte AS d ");
			query.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
			query.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			query.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			query.Append("LEFT JOIN critmod AS c ON(c.no_critmod = d.no_critmod) ");
			query.Append("LEFT JOIN modele AS mo ON(c.no_modele = mo.no_modele) ");
			query.Append("LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = d.no_sous_famille) ");
			// The ArticleSP value is concatenated straight into the text. The AND that follows
			// comes right after the closing parenthesis, which PostgreSQL accepts without a space.
			query.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture and (d.code is null and d.no_sous_famille = " + (int)CstFamily.ArticleSP + ")");
			query.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			if (_Data.CronArgsCompta.ForceExport)
			{
				query.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			}
			else
				query.Append("AND e.compta = false ");
			// Grouping adds d.taxe1, so amounts with different d.taxe1 values stay on separate
			// lines. The column-5 lookup is repeated here, as in the first branch.
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, d.taxe1, ");
			else
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, d.taxe1, ");
			query.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE ((d.no_sous_famille = {2} and  cc1.cpt_acomptetva and cc1.no_groupe_taxe is null)) AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CptSens.Credit, (int)CptLien.CompteTVA, (int)CstFamily.ArticleSP);
			query.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE ((d.no_sous_famille = {2} and  cc2.cpt_acomptetva and cc2.no_groupe_taxe is null)) AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CptSens.Credit, (int)CptLien.CompteTVAMagasin, (int)CstFamily.ArticleSP);
			query.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_groupe_taxe IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.sens = {1} AND cc3.quarantaine = 0 and not COALESCE(cc3.cpt_acomptetva, false)) , ", (int)CptLien.FamilleTVAGroupeTaxe1, (int)CptSens.Credit);
			query.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4 WHERE cc4.no_groupe_taxe IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.sens = {1} AND cc4.quarantaine = 0 and not COALESCE(cc4.cpt_acomptetva, false)), ''))))", (int)CptLien.FamilleTVAGroupeTaxe1, (int)CptSens.Credit);


			query.Append(" UNION ALL ");

			// TVA sur avoirs TC
			query.Append("SELECT ");
			// Uses the same row filter as the credit VAT branch, but the amount is negated and the
			// account is searched among acompte-VAT accounts in the debit direction only, first
			// for the store, then for the company.
			query.Append("'3' As type, "); // RG
			query.Append("e.date_vte, ");  // e.date_vte	 // 1
			query.Append("m.code_magasin, ");
			query.Append("e.caisse % 100 as caisse, ");  // 3
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("l.n_debit, "); // 4
			else
				query.Append("0, ");
			query.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE d.no_sous_famille = {2} and  cc1.cpt_acomptetva and cc1.no_groupe_taxe is null AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CptSens.Debit, (int)CptLien.CompteTVA, (int)CstFamily.ArticleSP);	// 5
			query.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE d.no_sous_famille = {2} and  cc2.cpt_acomptetva and cc2.no_groupe_taxe is null AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CptSens.Debit, (int)CptLien.CompteTVAMagasin, (int)CstFamily.ArticleSP);	// 5
			// The innermost fallback is NULL rather than ''. A missing debit account therefore
			// reaches the writers as DBNull, and they raise the VAT account error.
			query.Append("null)), ");

			query.Append("SUM(-d.tva),");
			query.Append("e.no_entvte, ");
			query.Append("'', "); // r.type_reg
			query.Append("'', "); // 8
			query.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0 and not COALESCE(cc1.cpt_acomptetva, false)), ''), "); // 9
			query.Append("'' "); // 10
			query.Append("FROM detvte AS d ");
			query.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) ");
			query.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			query.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			query.Append("LEFT JOIN critmod AS c ON(c.no_critmod = d.no_critmod) ");
			query.Append("LEFT JOIN modele AS mo ON(c.no_modele = mo.no_modele) ");
			query.Append("LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = d.no_sous_famille) ");
			query.Append("WHERE e.caisse % 100 >= 0 and d.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture and (d.code is null and d.no_sous_famille = " + (int)CstFamily.ArticleSP + ") ");
			query.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			if (_Data.CronArgsCompta.ForceExport)
			{
				query.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			}
			else
				query.Append("AND e.compta = false ");
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, d.taxe1, ");
			else
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, d.taxe1, ");
			query.AppendFormat("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE d.no_sous_famille = {2} and  cc1.cpt_acomptetva and cc1.no_groupe_taxe is null AND cc1.no_magasin = m.no_magasin AND cc1.sens = {0} AND cc1.quarantaine = 0), ", (int)CptSens.Debit, (int)CptLien.CompteTVA, (int)CstFamily.ArticleSP);
			query.AppendFormat("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE d.no_sous_famille = {2} and  cc2.cpt_acomptetva and cc2.no_groupe_taxe is null AND cc2.no_societe = m.no_societe AND cc2.sens = {0} AND cc2.quarantaine = 0), ", (int)CptSens.Debit, (int)CptLien.CompteTVAMagasin, (int)CstFamily.ArticleSP);
			query.Append("null)) ");
			query.Append(" UNION ALL ");

			// Tiers Client
			query.Append("SELECT ");
			// This payment branch gives one line per payment mode. The account is looked up in
			// this order: the payment mode's account for the store, then for the company; then the
			// ReglementDivers account for the store, then for the company; otherwise ''.
			query.Append("'2' As type, "); // RG
			query.Append("e.date_vte, ");  // e.date_vte	 // 1
			query.Append("m.code_magasin, ");
			query.Append("e.caisse % 100 as caisse, ");
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("l.n_debit, "); // 4
			else
				query.Append("0, ");
			query.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			query.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
			query.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", (int)CptLien.ReglementDivers);
			query.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), '')))), ", (int)CptLien.ReglementDivers);

			// The amount is computed exactly as in the client branch: the payment minus the VAT of
			// its voucher.
			query.Append("SUM(mr.rg - sign(mr.rg) * COALESCE((SELECT SUM(COALESCE((elem->>'MontantTVA')::numeric, 0)) AS total_montanttva FROM bon as b1, LATERAL jsonb_array_elements(b1.infotva::jsonb) AS elem WHERE b1.no_bon = b.no_bon), 0)), "); // 6
			query.Append("e.no_entvte, ");
			// Columns 8 and 9 hold the payment mode's type and label here; the other branches
			// leave them ''.
			query.Append("r.type_reg, ");
			query.Append("r.libelle, ");
			query.Append("COALESCE((SELECT cc1.compte FROM cpt_compte AS cc1 WHERE cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0 AND cc1.lien = 0), ''), ");
			// The code is taken from the code table only without EntVte, and in that case it is
			// also added to GROUP BY.
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("COALESCE(co.code, '') ");
			else
				query.Append("'' ");

			query.Append("FROM modreg AS mr ");
			query.Append("LEFT JOIN bon AS b USING(no_bon) ");
			query.Append("LEFT JOIN code AS co USING(no_code) ");
			query.Append("LEFT JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) ");
			query.Append("LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) ");
			query.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
			query.Append("LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) ");
			query.Append("WHERE e.caisse % 100 >= 0 and mr.quarantaine = 0 AND e.quarantaine = 0 AND e.cloture ");
			query.AppendFormat("AND e.no_magasin IN({0}) ", StringSQL.GenerationIN(_Data.CronArgsCompta.ListeMagasin));
			if (_Data.CronArgsCompta.ForceExport)
			{
				query.AppendFormat("AND e.date_vte >= '{0}' AND e.date_vte <= '{1}' ", StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateDeb), StringSQL.FormatSQLDate(_Data.CronArgsCompta.DateFin));
			}
			else
				query.Append("AND e.compta = false ");

			// On exclut les FC brouillons
			if (!_Data.CronArgsCompta.IncludeFCJRegl)
				query.Append("AND (l.typevente & 1) != 1 ");
			// Si c'est la remise, on envoie les réglements au premier jour d'activation
			query.AppendFormat("AND r.flag & {0} != {1} ", (int)RepCommon.ModeReg.Remise, (int)RepCommon.ModeReg.Remise);
			if (_Data.UserParams.LocalComportement.RbRemise)
				query.AppendFormat(" AND (e.date_vte < '{0}' OR r.flag & {1} != {2})",
					StringSQL.FormatSQLDate(_Data.UserParams.LocalComportement.DateDActivation.Date),
				133693440,
					(int)(RepCommon.ModeReg.AvoirFinAnnee | RepCommon.ModeReg.RemSurPlafond | RepCommon.ModeReg.AvoirSurStock));

			query.Append(" ");
			// Grouping by r.type_reg and r.libelle keeps each payment mode on its own line.
			if (!_Data.CronArgsCompta.EntVte)
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, l.n_debit, e.no_entvte, r.type_reg, r.libelle, COALESCE(co.code, ''), ");
			else
				query.Append("GROUP BY e.date_vte, m.code_magasin, m.no_magasin, e.caisse % 100, e.no_entvte, r.type_reg, r.libelle, ");
			// This is the same per-payment split as in the client branch, so client lines and
			// payment lines for a sale are grouped at the same granularity.
			if (!_Data.CronArgsCompta.EntVte)
				query.AppendFormat("CASE WHEN r.flag & {0} != {1} THEN mr.no_modreg ELSE 0 END, ", 133693440, (int)RepCommon.ModeReg.Pertes);
			query.Append("COALESCE((SELECT addstr(cc1.compte, '|', cc1.libelle) FROM cpt_compte AS cc1 WHERE mr.no_reglement = cc1.no_reglement AND cc1.no_magasin = m.no_magasin AND cc1.quarantaine = 0), ");
			query.Append("COALESCE((SELECT addstr(cc2.compte, '|', cc2.libelle) FROM cpt_compte AS cc2 WHERE mr.no_reglement = cc2.no_reglement AND cc2.no_societe = m.no_societe AND cc2.quarantaine = 0), ");
			query.AppendFormat("COALESCE((SELECT addstr(cc3.compte, '|', cc3.libelle) FROM cpt_compte AS cc3 WHERE cc3.no_reglement IS null AND cc3.lien = {0} AND cc3.no_magasin = m.no_magasin AND cc3.quarantaine = 0), ", (int)CptLien.ReglementDivers);
			query.AppendFormat("COALESCE((SELECT addstr(cc4.compte, '|', cc4.libelle) FROM cpt_compte AS cc4  WHERE cc4.no_reglement IS null AND cc4.lien = {0} AND cc4.no_societe = m.no_societe AND cc4.quarantaine = 0), ''))))", (int)CptLien.ReglementDivers);

			// The ORDER BY applies to the whole parenthesized union and uses the column names of
			// the first branch. With EntVte, column 4 is an unnamed literal, so n_debit is left
			// out. Sorting by type last puts '1', '2' and '3' rows in that order for each date,
			// store, till and debit. SQLWriteEBP and SQLWriteQuadraCOMPTA rely on this order to
			// restart their counter.
			if (!_Data.CronArgsCompta.EntVte)
				query.Append(") ORDER BY date_vte, code_magasin, caisse, n_debit, type");
			else
				query.Append(") ORDER BY date_vte, code_magasin, caisse, type");
			return query.ToString();
		}

		/// <summary>
		/// Turns one query row into one semicolon-separated line. The fields are: journal,
		/// formatted date, day of month, an empty field, label, account number, two amount columns,
		/// store, till, formatted debit number, payment type, payment label and store account. If
		/// the account column is empty, it throws UEG_Exception before returning anything.
		/// </summary>
		protected override List<String> SQLWriteNormal(IDataReader Reader, string Journal)
		{
			List<String> ListeLigne = new List<String>();
			StringBuilder line = new StringBuilder();

			// Peupler la ligne
			String typeligne = Reader.GetString(0);
			line.Append(Journal.ToUpper());      // 0
			line.Append(";");
			// FormatDate is a .NET format string placed inside the composite format: 'ddMMyy'
			// turns it into '{0:ddMMyy}'.
			line.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));      // 1
			line.Append(";");
			line.Append(Reader.GetDateTime(1).Day.ToString());      // 2
			line.Append(";");
			line.Append(";"); // 3
			string sLibelle = "";
			// The long label is built with the debit number from column 4. The short label, used
			// with EntVte, is built without it, since column 4 is a literal 0 in that mode.
			if (!_Data.CronArgsCompta.EntVte)
				sLibelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
			else
				sLibelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
			// A NULL or blank account stops the export with a message chosen by row type and
			// naming the sale label. The check runs before Split, so the written account number is
			// never empty.
			if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
			{
				switch (typeligne)
				{
					case "1":
						throw new UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", sLibelle, Reader.GetDateTime(1)));
					case "2":
						throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte règlement du ") + sLibelle);
					case "3":
						throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte TVA du ") + sLibelle);
				}
			}
			// The account arrives as 'number|label': '411000|Clients' gives the number 411000 and
			// the label Clients. The number is trimmed and upper-cased.
			string[] sCompte = Reader.GetString(5).Split('|');
			string sNumCompte = sCompte[0].Trim().ToUpper();
			string sLibelleCompte = "";
			if (sCompte.Length > 1)    // @150129 : éviter erreur fatale si pas de libelle compte
				sLibelleCompte = sCompte[1].Trim();
			// The label field joins the sale label and the styled account label with ', '. When
			// the sale label is empty, the separator is left out.
			line.Append(sLibelle);             // 4
			if (sLibelle != "")
				line.Append(", ");
			line.Append(FormatString.Style(sLibelleCompte));
			line.Append(";");                                       // 5
			// Numéro de compte
			line.Append(sNumCompte);                   // 6
			line.Append(";");

			// The sign decides the column. For types 1 and 3, a positive amount goes in the first
			// column, and a negative amount goes in the second column as a positive value. Type 2
			// does the opposite. Example with TailleDecimal 2: an amount of 100 gives 100 with two
			// decimals then 0 on a client line, but 0 then 100 with two decimals on a payment
			// line. The decimal separator comes from _Format.
			decimal montant = Reader.GetDecimal(6);
			switch (typeligne)
			{
				case "1":
					if (montant < 0)
						line.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -montant);
					else
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", montant);				// 7
					break;
				case "2":
					if (montant >= 0)
						line.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", montant);
					else
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", -montant);					// 7
					break;
				case "3":
					if (montant < 0)
						line.AppendFormat(_Format, "0;{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "}", -montant);
					else
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "};0", montant);					// 7
					break;
			}
			line.Append(";");
			// Store code and till are written as read, without padding.
			line.Append(Reader.GetInt32(2));           // 8
			line.Append(";");
			line.Append(Reader.GetInt16(3));           // 9
			line.Append(";");
			// PCode formats the debit number taken from column 4.
			line.Append(ProcedureFormatage.PCode(null, null, Reader.GetInt64(4)));        // 10
			line.Append(";");
			line.Append(Reader.GetString(8));          // 11
			line.Append(";");
			line.Append(Reader.GetString(9));          // 12 
			line.Append(";");
			line.Append(Reader.GetString(10));         // 13

			ListeLigne.Add(line.ToString());

			// Registers the sale header under 'v-' plus no_entvte. The ContainsKey check lets
			// several rows of the same sale pass without adding the key a second time.
			if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
				_Data.DicEnt.Add("v-" + Reader.GetString(7), true);
			return ListeLigne;
		}

		/// <summary>
		/// Writes one comma-separated line. The fields are: counter, date, journal, empty, account
		/// number, empty, quoted label, empty quoted lettering, amount with D or C, empty,
		/// currency, payment type, payment label, store account, and a trailing comma. CptLine
		/// belongs to the caller; this method only reads it or resets it.
		/// </summary>
		protected override List<String> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<String> ListeLigne = new List<String>();
			StringBuilder line = new StringBuilder();

			// Peupler la ligne
			String typeligne = Reader.GetString(0);
			// Rows arrive sorted by type within each group. A type smaller than the previous one
			// in string order, such as '1' after '3', marks a new group and resets CptLine to 1.
			// MaxType then keeps the current type for the next row. When MaxType is null, string
			// comparison with null is positive, so the first row keeps the caller's value.
			if (typeligne.CompareTo(MaxType) < 0)
				CptLine = 1;
			MaxType = typeligne;
			string sLibelle = "";
			if (!_Data.CronArgsCompta.EntVte)
				sLibelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
			else
				sLibelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
			line.Append(CptLine.ToString());             // 0
			line.Append(",");
			line.AppendFormat("{0:" + _Data.CronArgsCompta.FormatDate + "}", Reader.GetDateTime(1));      // 1
			line.Append(",");
			line.Append(Journal.ToUpper());      // 2
			line.Append(",");                                  // 3

			if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
			{
				switch (typeligne)
				{
					case "1":
						throw new UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", sLibelle, Reader.GetDateTime(1)));
					case "2":
						throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte règlement du ") + sLibelle);
					case "3":
						throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte TVA du ") + sLibelle);
					default:
						break;
				}
			}
			string[] sCompte = Reader.GetString(5).Split('|');
			string sNumCompte = sCompte[0].Trim().ToUpper();
			string sLibelleCompte = "";
			if (sCompte.Length > 1)   // @150129 : éviter erreur fatale si pas de libelle compte
				sLibelleCompte = sCompte[1].Trim();
			// Numéro de compte
			line.Append(sNumCompte);                   // 4								
			line.Append(",");
			line.Append(",");                          // 5
			// Libellé
			line.Append("\"");
			line.Append(sLibelle);                 // 6
			if (sLibelle != "")
				line.Append(", ");
			line.Append(FormatString.Style(sLibelleCompte));
			line.Append("\"");                                 // 6
			line.Append(",");
			// Lettrage
			line.Append("\"\"");                          // 7							
			line.Append(",");

			// Only the letter carries the sign. For types 1 and 3, a negative amount is written as
			// its absolute value with D, and a non-negative one with C; type 2 is reversed.
			// Example with TailleDecimal 2: -25 on a VAT line gives 25 with two decimals and D,
			// and on a payment line the same digits with C.
			decimal montant = Reader.GetDecimal(6);
			switch (typeligne)
			{
				case "1":
				case "3":
					if (montant < 0)
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", -montant); // 8
					else
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", montant);				// 8
					break;
				case "2":
					if (montant >= 0)
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},D", montant);
					else
						line.AppendFormat(_Format, "{0:n" + _Data.UserParams.LocalComportement.TailleDecimal.ToString() + "},C", -montant);					// 8
					break;
				default:
					break;
			}
			line.Append(",");
			line.Append(",");
			// Monnaies
			line.Append(_Data.CronArgsCompta.Monnaies);  // 9
			line.Append(",");

			// Analytique AN
			line.Append(Reader.GetString(8));       // 10
			line.Append(",");                           // 11
			line.Append(Reader.GetString(9));        // 12
			line.Append(",");
			line.Append(Reader.GetString(10));       // 13
			line.Append(",");  // 14


			ListeLigne.Add(line.ToString());
			if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
				_Data.DicEnt.Add("v-" + Reader.GetString(7), true);
			return ListeLigne;
		}

		/// <summary>
		/// Writes one fixed-width line with no separators. It contains, in order: 'M', the account
		/// number, a two-character journal prefix, piece '000', the date as DDMMYY, blank fields, C
		/// or D with a signed amount in cents, more blank fields, 'EUR', a three-character journal
		/// prefix, flags, a 30-character label and blank analytic fields. Each field's position
		/// depends only on the widths appended before it, so every width must be kept.
		/// </summary>
		protected override List<String> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine)
		{
			List<String> ListeLigne = new List<String>();
			StringBuilder line = new StringBuilder();

			// Peupler la ligne
			String typeligne = Reader.GetString(0);
			if (typeligne.CompareTo(MaxType) < 0)
				CptLine = 1;
			MaxType = typeligne;
			string sLibelle = "";
			if (!_Data.CronArgsCompta.EntVte)
				sLibelle = GetLibelleVteLong(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetInt64(4), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
			else
				sLibelle = GetLibelleVteCourt(Reader.GetInt32(2), Reader.GetInt16(3), Reader.GetString(8), Reader.GetString(9), Reader.GetString(11));
			if (Reader.IsDBNull(5) || Reader.GetString(5).Trim() == "")
			{
				switch (typeligne)
				{
					case "1":
						throw new UEG_Exception(150995031, LoadPack.StringFormat("Erreur sur le compte client du {0} à la date du {1:d}", sLibelle, Reader.GetDateTime(1)));
					case "2":
						throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte règlement du ") + sLibelle);
					case "3":
						throw new UEG_Exception(150995031, LoadPack.Translate("Erreur sur le compte TVA du ") + sLibelle);
					default:
						break;
				}
			}
			string[] sCompte = Reader.GetString(5).Split('|');
			string sNumCompte = sCompte[0].Trim().ToUpper();
			string sLibelleCompte = "";
			if (sCompte.Length > 1)   // @150129 : éviter erreur fatale si pas de libelle compte
				sLibelleCompte = sCompte[1].Trim();
			// Libellé
			if (sLibelle != "")
				sLibelle += ", ";
			sLibelle += FormatString.Style(sLibelleCompte);

			// PadRight(8) on the next line pads short account numbers but leaves longer ones
			// whole. A longer number widens the line and shifts every later field.
			line.Append("M");
			// Compte
			line.Append(sNumCompte.PadRight(8));  // numero de compte sur 8 Caractères											  
																	   // Journal
			line.Append(Journal.ToUpper().Substring(0, 2));          // Journal : 2 caractères		
			line.Append("000");											// 3 caracteres, numéro de pièce, qui sert à grouper les montants	
																		// Date
			line.Append(String.Format("{0:00}{1:00}{2:00}", Reader.GetDateTime(1).Day, Reader.GetDateTime(1).Month, Reader.GetDateTime(1).Year % 100));  // JJMMAA
			line.Append(" ");	// Indicateur d'exercice
			line.Append("".PadLeft(20)); // 20 caractères, n° de facture
										 // Montant du montant
			decimal montant = Reader.GetDecimal(6);
			// The letter depends only on the type: C for 1 and 3, D for 2. The sign stays in the
			// digits: the amount is multiplied by 100 and printed without decimals through the
			// three-section custom format. Example: 100.50 gives 'C0000000010050', and -100.50
			// gives 'C-000000010050', where the minus takes one of the 13 positions.
			switch (typeligne)
			{
				case "1":
				case "3":
					// On a des 13,4
					line.AppendFormat(_Format, "C{0:0000000000000;-000000000000;0000000000000}", montant * 100);       // 14 Caracteres, 2 décimales
					break;
				case "2":
					line.AppendFormat(_Format, "D{0:0000000000000;-000000000000;0000000000000}", montant * 100);       // 14 Caracteres, 2 décimales
					break;
			}



			line.Append("".PadLeft(8)); // lettre code de reglement 
			line.Append("".PadLeft(6));
			line.Append("".PadLeft(2)); // statut de lettrage 
			line.Append("".PadLeft(3)); // numero de code devise, utile pour double comptabilité
			line.Append("".PadLeft(5));
			// Montant du montant en devise
			line.Append("".PadLeft(10)); // 9 et pas 14 Caracteres, 2 décimales
			line.Append("".PadLeft(10)); // 9 et pas 14 Caracteres, 2 décimales
			line.Append("".PadLeft(8)); // 14 caracteres date d'échéance. 8 espaces qui ne pourront être corrigé
			line.Append("EUR"); // 3 caractères : Si vide la devise par defaut sera appliquée
			line.Append(Journal.ToUpper().Substring(0, 3)); // 3 car. quadra utilise 1 car. vaut la peine d'avoir + 

			line.Append(" "); // indicateur monnaie
			line.Append(" "); // indicateur euro : similaire à EUR
			line.Append(" "); // indicateur de valeur bloquée

			// Libellé du mouvement
			line.Append(sLibelle.PadRight(30).Substring(0, 30)); // 30 carac libellé
																 // Analytique comptabilité AN 1
			line.Append("".PadLeft(2)); // année axe d'analyse 1 2 chiffres, si vide exercice courant
			line.Append("".PadLeft(10)); // code section analyse 1 sur 10 caracteres (tous les axes quadra sont sur 10 car)
			line.Append("".PadLeft(10)); // code montant analyse 1 sur 10 caracteres  
										 // Analytique comptabilité AN 2
			line.Append("".PadLeft(13)); // montant analytique 1 ;2 décimales
			line.Append("".PadLeft(12)); // montant analytique 1 EURO;2 décimales
			line.Append("".PadLeft(10)); // date de valeur 1 8 caracteres
			line.Append("".PadLeft(10)); // date de valeur 2 8 caracteres

			line.Append("".PadLeft(4)); // Code Service de l'utilisateur en .Pas utilisé dans Quadra compta
			line.Append("".PadLeft(14)); // deux caracteres pour la nature analytique et 12 caracteres pour le montant de l'écriture analytique en euro

			ListeLigne.Add(line.ToString());
			// Registers the sale header the same way the other two writers do, adding the key only
			// once per sale.
			if (!_Data.DicEnt.ContainsKey("v-" + Reader.GetString(7)))
				_Data.DicEnt.Add("v-" + Reader.GetString(7), true);
			return ListeLigne;
		}
	}
}
