-- Deux magasins de la société 1 (comptes complets), un magasin de la société 2 sans compte client ; V4 : facture brouillon (typevente 1)
INSERT INTO magasin VALUES (1, 101, 1), (2, 102, 1), (3, 103, 2);
INSERT INTO membre VALUES (1, NULL), (2, NULL);
INSERT INTO carte VALUES (10, 1), (20, 2);
INSERT INTO reglement VALUES (1, 'CB', 'Carte bancaire', 0), (2, 'ESP', 'Espèces', 0);
INSERT INTO code VALUES (1, 'C01');
INSERT INTO sous_famille VALUES (1);
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse, cloture, compta) VALUES
	('V1', 1, '2026-12-01', 101, true, false), ('V2', 2, '2026-12-02', 2, true, false),
	('V3', 1, '2026-12-03', 1, true, true), ('V9', 3, '2026-12-04', 1, true, false), ('V4', 2, '2026-12-05', 2, true, false);
INSERT INTO ligvte VALUES (1, 'V1', 1001, 10, 0), (2, 'V2', 2001, 20, 0), (3, 'V3', 3001, 10, 0), (9, 'V9', 9001, 20, 0), (4, 'V4', 4001, 20, 1);
INSERT INTO modreg VALUES (1, 1, 1, NULL, 1, 100, 0), (2, 1, 2, NULL, NULL, 20.5, 0), (3, 2, 1, NULL, NULL, -30, 0),
	(4, 3, 2, NULL, NULL, 50, 0), (9, 9, 1, NULL, NULL, 10, 0), (5, 4, 2, NULL, NULL, 40, 0);
INSERT INTO detvte (no_detvte, no_ligvte, no_sous_famille, code, taxe1, tva) VALUES (1, 1, 1, NULL, 20, 10);
INSERT INTO cpt_compte (compte, libelle, no_magasin, no_societe, no_membre, no_reglement, lien, sens, cpt_acomptetva) VALUES
	('411m1', 'client Martin', 1, NULL, 1, NULL, NULL, NULL, false),
	('411000', 'clients divers', NULL, 1, NULL, NULL, 1, NULL, false),
	('512CB', 'banque CB', NULL, 1, NULL, 1, NULL, NULL, false),
	('530', 'caisse', NULL, 1, NULL, NULL, 2, NULL, false),
	('44571', 'TVA acomptes', NULL, 1, NULL, NULL, NULL, 2, true),
	('44587', 'TVA acomptes avoirs', NULL, 1, NULL, NULL, NULL, 1, true),
	('5311', 'magasin 1', 1, NULL, NULL, NULL, 0, NULL, false);
