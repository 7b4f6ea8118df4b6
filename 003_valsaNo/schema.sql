-- Base de l'export valsaNo : les tables et colonnes que lit le journal des règlements clients
CREATE TABLE magasin (no_magasin integer PRIMARY KEY, code_magasin integer NOT NULL, no_societe integer NOT NULL);
CREATE TABLE membre (no_membre integer PRIMARY KEY, no_familleclient integer);
CREATE TABLE carte (no_carte integer PRIMARY KEY, no_membre integer);
CREATE TABLE entvte (
	no_entvte text PRIMARY KEY, no_magasin integer NOT NULL, date_vte date NOT NULL, caisse smallint NOT NULL,
	cloture boolean NOT NULL DEFAULT false, compta boolean NOT NULL DEFAULT false, quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE ligvte (
	no_ligvte integer PRIMARY KEY, no_entvte text NOT NULL, n_debit bigint NOT NULL, no_carte integer, typevente integer NOT NULL DEFAULT 0);
CREATE TABLE reglement (no_reglement integer PRIMARY KEY, type_reg text NOT NULL, libelle text NOT NULL, flag integer NOT NULL DEFAULT 0);
CREATE TABLE code (no_code integer PRIMARY KEY, code text NOT NULL);
CREATE TABLE bon (no_bon integer PRIMARY KEY, infotva text);
CREATE TABLE modreg (
	no_modreg integer PRIMARY KEY, no_ligvte integer NOT NULL, no_reglement integer NOT NULL, no_bon integer, no_code integer,
	rg numeric NOT NULL, quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE sous_famille (no_sous_famille integer PRIMARY KEY);
CREATE TABLE modele (no_modele integer PRIMARY KEY);
CREATE TABLE critmod (no_critmod integer PRIMARY KEY, no_modele integer);
CREATE TABLE detvte (
	no_detvte integer PRIMARY KEY, no_ligvte integer NOT NULL, no_critmod integer, no_sous_famille integer, code text,
	taxe1 numeric, tva numeric NOT NULL DEFAULT 0, quarantaine smallint NOT NULL DEFAULT 0);
CREATE TABLE cpt_compte (
	no_compte serial PRIMARY KEY, compte text NOT NULL, libelle text,
	no_magasin integer, no_societe integer, no_membre integer, no_familleclient integer, no_reglement integer, no_groupe_taxe integer,
	lien integer, sens integer, cpt_acomptetva boolean NOT NULL DEFAULT false, quarantaine smallint NOT NULL DEFAULT 0);

-- Concatène a et b séparés par sep, ou rend celui des deux qui n'est pas vide
CREATE FUNCTION addstr(a text, sep text, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
	SELECT CASE WHEN COALESCE(a, '') = '' THEN b WHEN COALESCE(b, '') = '' THEN a ELSE a || sep || b END
$$;
