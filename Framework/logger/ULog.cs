/*
 * A named log that formats a message and writes it to standard error with a timestamp, a level and
 * the operation name. The overloads taking an exception append each message along its
 * InnerException chain. AppLog is named after the product, and CreateLogOperation gives logs named
 * for other operations.
 */
using System;
using LoadResources;

namespace logger
{
	/// <summary>
	/// Journal d'une opération : écrit sur la sortie d'erreur de la console
	/// </summary>
	public class ULog
	{
		public static readonly ULog AppLog = new ULog(LoadPack.ProductName);
		private readonly string _Operation;

		private ULog(string operation)
		{
			_Operation = operation;
		}

		public ULog CreateLogOperation(string name) => new ULog(name);

		public void Info(string format, params object[] args) => Ecrire("INFO", null, format, args);
		public void Info(Exception ex, string format, params object[] args) => Ecrire("INFO", ex, format, args);
		public void Warning(string format, params object[] args) => Ecrire("AVERTISSEMENT", null, format, args);
		public void Warning(Exception ex, string format, params object[] args) => Ecrire("AVERTISSEMENT", ex, format, args);
		public void Error(string format, params object[] args) => Ecrire("ERREUR", null, format, args);
		public void Error(Exception ex, string format, params object[] args) => Ecrire("ERREUR", ex, format, args);

		private void Ecrire(string niveau, Exception ex, string format, object[] args)
		{
			var texte = LoadPack.StringFormat(format, args);
			// An exception that wraps one inner exception gives "text : outer message : inner
			// message".
			for (; ex != null; ex = ex.InnerException) texte += " : " + ex.Message;
			Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, niveau, _Operation, texte);
		}
	}
}
