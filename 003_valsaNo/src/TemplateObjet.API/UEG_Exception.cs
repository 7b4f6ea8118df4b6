using System;

namespace TemplateObjet.API
{
	/// <summary>
	/// Erreur de gestion, avec son code, à montrer à l'utilisateur
	/// </summary>
	public class UEG_Exception : Exception
	{
		/// <summary>
		/// Program prints only Message and returns 1; Code is not read there.
		/// </summary>
		public readonly int Code;

		public UEG_Exception(int code, string message) : base(message)
		{
			Code = code;
		}
	}
}
