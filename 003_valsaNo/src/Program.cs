/*
 * Command-line entry point. It parses the connection string, format, shop list, output file and
 * key=value options into a Data, then runs the client payment journal export. It returns 2 when
 * there are too few arguments, 1 on a UEG_Exception (whose message goes to standard error) and 0
 * on success. Other exceptions propagate.
 */
using System;
using System.Globalization;
using System.Linq;
using Npgsql;
using TemplateObjet.API;

namespace valsaNo
{
	internal static class Program
	{
		/// <summary>
		/// valsaNo CONNEXION Normal|EBP|QuadraCOMPTA MAGASIN[,MAGASIN…] FICHIER [options]
		/// </summary>
		internal static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("valsaNo CONNEXION Normal|EBP|QuadraCOMPTA MAGASIN[,MAGASIN…] FICHIER [entvte] [fc] [du=AAAA-MM-JJ au=AAAA-MM-JJ] [remise=AAAA-MM-JJ] [formatdate=F] [monnaies=M] [decimales=N]");
				return 2;
			}
			var data = new Data();
			var cron = data.CronArgsCompta;
			var local = data.UserParams.LocalComportement;
			// The format name is matched case-insensitively, and an unknown name throws.
			cron.Format = (FormatCompta)Enum.Parse(typeof(FormatCompta), args[1], true);
			cron.ListeMagasin = args[2].Split(',').Select(int.Parse).ToList();
			cron.Fichier = args[3];
			foreach (var option in args.Skip(4))
			{
				var cv = option.Split(new[] { '=' }, 2);
				switch (cv[0])
				{
					case "entvte": cron.EntVte = true; break;
					case "fc": cron.IncludeFCJRegl = true; break;
					// Only du turns on ForceExport; au given alone just sets the end date.
					case "du": cron.ForceExport = true; cron.DateDeb = Date(cv[1]); break;
					case "au": cron.DateFin = Date(cv[1]); break;
					case "remise": local.RbRemise = true; local.DateDActivation = Date(cv[1]); break;
					case "formatdate": cron.FormatDate = cv[1]; break;
					case "monnaies": cron.Monnaies = cv[1]; break;
					case "decimales": local.TailleDecimal = int.Parse(cv[1]); break;
					default: throw new ArgumentException(option);
				}
			}
			try
			{
				using (var connexion = new NpgsqlConnection(args[0]))
				{
					connexion.Open();
					new JReglementClient(data).Exporter(connexion);
				}
			}
			catch (UEG_Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Dates must be exactly yyyy-MM-dd, as in du=2026-12-02.
		/// </summary>
		private static DateTime Date(string texte) => DateTime.ParseExact(texte, "yyyy-MM-dd", CultureInfo.InvariantCulture);
	}
}
