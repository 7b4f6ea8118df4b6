/*
 * Integration tests that run Program.Main against a PostgreSQL test database rebuilt from the
 * schema and test data, then check the exported file for the Normal, EBP and QuadraCOMPTA formats.
 * They also cover a missing account stopping the export with exit code 1, the flagging of exported
 * sales, date ranges and the fc option.
 */
using System;
using System.IO;
using System.Linq;
using Npgsql;
using valsaNo;
using Xunit;

public class ExportTests
{
	const string Cnx = "Host=127.0.0.1;Username=postgres;Password=postgres;Database=valsa_tests";
	readonly string Fichier = Path.GetTempFileName();

	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from a dropped and recreated
	/// schema. The relative paths depend on the directory the tests run in.
	/// </summary>
	public ExportTests()
	{
		// Base neuve : le schéma livré, puis les ventes de test
		Sql("DROP SCHEMA public CASCADE; CREATE SCHEMA public;" + File.ReadAllText("../../../../schema.sql") + File.ReadAllText("../../../donnees.sql"));
	}

	/// <summary>
	/// Opens a connection for each statement and returns the first column of the first row, or null
	/// when there is none.
	/// </summary>
	static object Sql(string sql)
	{
		using (var c = new NpgsqlConnection(Cnx))
		{
			c.Open();
			return new NpgsqlCommand(sql, c).ExecuteScalar();
		}
	}

	/// <summary>
	/// options[0] is the format and options[1] the shop list. The remaining options are passed
	/// after the file name. Main must return 0, after which the written file is read back.
	/// </summary>
	string[] Exporter(params string[] options)
	{
		var args = new[] { Cnx, options[0], options[1], Fichier };
		Assert.Equal(0, Program.Main(args.Concat(options.Skip(2)).ToArray()));
		return File.ReadAllLines(Fichier);
	}

	[Fact]
	public void Normal_UneLigneParLigneLue_SensSelonTypeEtSigne()
	{
		var lignes = Exporter("Normal", "1,2");
		Assert.Equal(8, lignes.Length);
		Assert.Contains("JREGLEMENTCLIENT;01/12/2026;1;;Mag. 101 caisse 1 ticket 1001, Client Martin;411M1;100.00;0;101;1;1001;;;5311", lignes);
		Assert.Contains("JREGLEMENTCLIENT;01/12/2026;1;;Mag. 101 caisse 1 ticket 1001 Carte bancaire C01, Banque CB;512CB;0;100.00;101;1;1001;CB;Carte bancaire;5311", lignes);
		Assert.Contains("JREGLEMENTCLIENT;01/12/2026;1;;Mag. 101 caisse 1 ticket 1001, TVA acomptes avoirs;44587;0;10.00;101;1;1001;;;5311", lignes);
		Assert.Contains("JREGLEMENTCLIENT;02/12/2026;2;;Mag. 102 caisse 2 ticket 2001, Clients divers;411000;0;30.00;102;2;2001;;;", lignes);
	}

	[Fact]
	public void EBP_ParVente_LibellesCourtsEtNumerosDeLigne()
	{
		Sql("INSERT INTO modreg VALUES (6, 2, 1, NULL, NULL, 0, 0)"); // règlement nul : pas de division par zéro
		var lignes = Exporter("EBP", "1,2", "entvte");
		Assert.Contains("4,01/12/2026,JREGLEMENTCLIENT,44587,,\"Mag. 101 caisse 1, TVA acomptes avoirs\",\"\",10.00,D,,EUR,,,5311,", lignes);
		Assert.Contains("5,01/12/2026,JREGLEMENTCLIENT,44571,,\"Mag. 101 caisse 1, TVA acomptes\",\"\",10.00,C,,EUR,,,5311,", lignes);
		Assert.Equal("1,01/12/2026,JREGLEMENTCLIENT,411M1,,\"Mag. 101 caisse 1, Client Martin\",\"\",120.50,C,,EUR,,,5311,", lignes[0]);
		Assert.Equal("1,02/12/2026,JREGLEMENTCLIENT,411000,,\"Mag. 102 caisse 2, Clients divers\",\"\",30.00,D,,EUR,,,,", lignes[5]);
		Assert.StartsWith("2,02/12/2026,JREGLEMENTCLIENT,512CB,", lignes[6]);
	}

	[Fact]
	public void QuadraCOMPTA_LargeurFixe()
	{
		var lignes = Exporter("QuadraCOMPTA", "2");
		Assert.Equal(2, lignes.Length);
		// The amount 30.00 appears as 000000003000: hundredths, padded to twelve digits.
		Assert.StartsWith("M411000  JR000021226" + new string(' ', 21) + "C-000000003000", lignes[0]);
		Assert.Equal("EURJRE   Mag. 102 caisse 2 ticket 2001,", lignes[0].Substring(107, 39));
		Assert.Equal(lignes[0].Length, lignes[1].Length);
		lignes = Exporter("QuadraCOMPTA", "1");
		Assert.Contains(lignes, l => l.StartsWith("M44587   JR000011226" + new string(' ', 21) + "C-000000001000" + new string(' ', 52) + "EURJRE"));
	}

	[Fact]
	public void CompteClientManquant_ArreteLExport()
	{
		var erreur = new StringWriter();
		var sortie = Console.Error;
		Console.SetError(erreur);
		var code = Program.Main(new[] { Cnx, "Normal", "1,3", Fichier });
		Console.SetError(sortie);
		Assert.Equal(1, code);
		Assert.StartsWith("Erreur sur le compte client du Mag. 103 caisse 1 ticket 9001 à la date du ", erreur.ToString());
		// After the failed run, sale V1 is still not flagged as exported.
		Assert.Equal(false, Sql("SELECT compta FROM entvte WHERE no_entvte = 'V1'"));
		// Removing account 44587 makes the next run fail on the VAT account of ticket 1001.
		Sql("DELETE FROM cpt_compte WHERE compte = '44587'");
		Console.SetError(erreur = new StringWriter());
		code = Program.Main(new[] { Cnx, "EBP", "1", Fichier });
		Console.SetError(sortie);
		Assert.Equal(1, code);
		Assert.StartsWith("Erreur sur le compte TVA du Mag. 101 caisse 1 ticket 1001", erreur.ToString());
	}

	[Fact]
	public void SansForceExport_SeulesLesVentesNonExportees_PuisMarquees()
	{
		Assert.Equal(8, Exporter("Normal", "1,2").Length);
		// The first run flags three sales, so a rerun without dates finds nothing left to export.
		Assert.Equal(3L, Sql("SELECT count(*) FROM entvte WHERE compta"));
		Assert.Empty(Exporter("Normal", "1,2"));
		// A du option forces a re-export of the given days even though those sales are already
		// flagged.
		var lignes = Exporter("Normal", "1,2", "du=2026-12-02", "au=2026-12-03");
		Assert.Equal(new[] { "02/12/2026", "02/12/2026", "03/12/2026", "03/12/2026" }, lignes.Select(l => l.Split(';')[1]));
	}

	[Fact]
	public void FacturesBrouillons_SeulementAvecFc()
	{
		// Ticket 4001 is left out unless fc is given, which then adds its two lines.
		Assert.DoesNotContain(Exporter("Normal", "2"), l => l.Contains("ticket 4001"));
		Assert.Equal(2, Exporter("Normal", "2", "fc").Count(l => l.Contains("ticket 4001")));
	}
}
