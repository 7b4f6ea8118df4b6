/*
 * Base for exporting one accounting journal. Exporter runs the subclass's read query, passes each
 * row to the writer for the chosen format, and writes all produced lines to the target file. It
 * then flags as exported every sale whose key the writers put into DicEnt. The line counter is
 * passed by reference to the EBP and QuadraCOMPTA writers, and it also rises by one per row here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LoadResources;
using RepCommon;

namespace valsaNo
{
	/// <summary>
	/// Export d'un journal comptable : lit ses lignes en base, les écrit au format choisi, marque les ventes exportées
	/// </summary>
	internal abstract class ExportJournal
	{
		protected readonly Data _Data;
		/// <summary>
		/// Montants sans séparateur de milliers, décimales au point
		/// </summary>
		protected readonly IFormatProvider _Format = new NumberFormatInfo { NumberGroupSeparator = "", NumberDecimalSeparator = "." };
		/// <summary>
		/// Type de la ligne précédente : un type plus petit commence une nouvelle écriture
		/// </summary>
		protected string MaxType = "";

		protected ExportJournal(Data Data)
		{
			_Data = Data;
		}

		protected abstract JournauxCompta JournauxCompta { get; }
		protected abstract string SQLLecture();
		protected abstract List<String> SQLWriteNormal(IDataReader Reader, string Journal);
		protected abstract List<String> SQLWriteEBP(IDataReader Reader, string Journal, ref int CptLine);
		protected abstract List<String> SQLWriteQuadraCOMPTA(IDataReader Reader, string Journal, ref int CptLine);

		public void Exporter(IDbConnection Connexion)
		{
			var lignes = new List<String>();
			string journal = JournauxCompta.ToString();
			// cptLine starts at 1. The writers may move it, and the loop adds one per row read.
			// The Normal writer never receives it.
			int cptLine = 1;
			using (var cmd = Connexion.CreateCommand())
			{
				cmd.CommandText = SQLLecture();
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						switch (_Data.CronArgsCompta.Format)
						{
							case FormatCompta.EBP:
								lignes.AddRange(SQLWriteEBP(reader, journal, ref cptLine));
								break;
							case FormatCompta.QuadraCOMPTA:
								lignes.AddRange(SQLWriteQuadraCOMPTA(reader, journal, ref cptLine));
								break;
							default:
								lignes.AddRange(SQLWriteNormal(reader, journal));
								break;
						}
						cptLine++;
					}
				}
				// The file is written only after every row has been read, so an exception while
				// reading leaves both the file and the sale flags as they were.
				File.WriteAllLines(_Data.CronArgsCompta.Fichier, lignes);

				// Les ventes exportées ne le seront plus (e.compta = false)
				var param = cmd.CreateParameter();
				param.ParameterName = "ventes";
				// DicEnt keys carry the two-character prefix "v-", which is cut off here. With no
				// keys the array is empty and no row is updated.
				param.Value = _Data.DicEnt.Keys.Select(k => k.Substring(2)).ToArray();
				cmd.Parameters.Add(param);
				cmd.CommandText = "UPDATE entvte SET compta = true WHERE no_entvte = ANY(@ventes)";
				cmd.ExecuteNonQuery();
			}
		}

		protected string GetLibelleVteCourt(int Magasin, short Caisse, string TypeReg, string LibelleReg, string CodeReg)
		{
			return Libelle(LoadPack.StringFormat("Mag. {0} caisse {1}", Magasin, Caisse), LibelleReg, CodeReg);
		}

		protected string GetLibelleVteLong(int Magasin, short Caisse, long Ticket, string TypeReg, string LibelleReg, string CodeReg)
		{
			return Libelle(LoadPack.StringFormat("Mag. {0} caisse {1} ticket {2}", Magasin, Caisse, Ticket), LibelleReg, CodeReg);
		}

		/// <summary>
		/// Empty parts are left out, so an empty payment label and code give just "Mag. 101 caisse
		/// 1".
		/// </summary>
		private static string Libelle(params string[] morceaux) => string.Join(" ", morceaux.Where(m => m != ""));
	}
}
