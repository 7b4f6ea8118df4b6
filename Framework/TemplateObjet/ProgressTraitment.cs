using System;
using System.Threading;
using logger;

namespace TemplateObjet
{
	/// <summary>
	/// Suivi d'un traitement en cours : son journal et son annulation
	/// </summary>
	public class ProgressTraitment
	{
		private readonly CancellationTokenSource _Annulation = new CancellationTokenSource();

		public ULog Logs { get; set; }

		public CancellationToken CancellationToken => _Annulation.Token;

		/// <summary>
		/// Annule le traitement
		/// </summary>
		public void SystemCancel() => _Annulation.Cancel();

		/// <summary>
		/// Attend le verrou, mais abandonne (CancelException) dès que le traitement est annulé
		/// </summary>
		public void CancelableEnterMonitor(object verrou)
		{
			// Checks for cancellation before each 50 ms attempt, so a cancel is noticed within
			// about 50 ms. On success the caller holds the lock and must call Monitor.Exit.
			do
			{
				if (CancellationToken.IsCancellationRequested) throw new CancelException();
			} while (!Monitor.TryEnter(verrou, 50));
		}
	}

	/// <summary>
	/// Levée quand un traitement est annulé
	/// </summary>
	public class CancelException : Exception
	{
		public CancelException() : base(LoadResources.LoadPack.Translate("Traitement annulé")) { }
	}

	/// <summary>
	/// Contexte d'exécution d'un travail métier
	/// </summary>
	public class ContexteMetier
	{
		/// <summary>
		/// One ProgressTraitment is created with the context, and the getter-only property never
		/// replaces it.
		/// </summary>
		public ProgressTraitment ProgressTraitment { get; } = new ProgressTraitment();
	}

	/// <summary>
	/// Options d'un traitement lancé depuis l'interface
	/// </summary>
	public class Traitment
	{
		/// <summary>
		/// Délai avant l'affichage de la progression (-1 : jamais)
		/// </summary>
		public int QuietTime;
		/// <summary>
		/// Désactive les saisies pendant le traitement
		/// </summary>
		public bool DeactiveLesSaisie = true;
	}
}
