namespace piu_GestionStock.Metier.Mouvement {
  public static class MetierMvt {
    /// <summary>
    /// Types réels des bons de mouvement de stock
    /// </summary>
    public enum TypeRealMvt {
      Entree,
      Sortie,
      Transfert,
      Inventaire
    }
  }
}
