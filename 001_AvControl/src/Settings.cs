using Listes;
using piu_GestionStock.Metier.Mouvement;
using Parametre;
using TemplateObjet;
using DesignProgress;
using System;
using RepGestionBase.Utilitaires;
using LienSGBDM;
using RepGestionBase;
using System.Threading;
using System.Collections.Generic;
using LoadResources;

#pragma warning disable CS1591

namespace AvControl
{
    public class IBrowseBonMvtType : BrowseMem<MetierMvt.TypeRealMvt>
    {
    }

    /// <summary>
    /// The base browse element for datas which must be get from the server. Base code as to be derived to implement FormatQuery and FillData, and construct the user interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BrowseMemLiveQuery<T, ConfType> : BrowseMem<T> where T : new()
    {

        ProgressTraitment _LoadTraitment = null;
        /// <summary>
        /// Special configuration : for browses which must be reloaded/requeried at any change.
        /// </summary>
        protected ConfType Args = default(ConfType);
        /// <summary>
        /// Begin a new liveQuery and changes the lists content with the result.
        /// Must be called on the main thread.
        /// </summary>
        /// <param name="Args"></param>
        public void Reload(ConfType Args)
        {
            var frm = FindForm();
            // Reload does nothing when the control is not on a live form.
            if (frm == null || frm.IsDisposed) return;
            this.Args = Args;

            Traitment t = new Traitment();
            t.QuietTime = -1;
            t.DeactiveLesSaisie = false;

            List<T> result = null;
            ProgressTraitment charge = null;
            // Any running load is cancelled before a new one starts. _LoadTraitment is shared with
            // CancelReload under lock(this).
            CancelReload();

            SGBDM.Action(FindForm()
                , delegate (ContexteFrontEnd c)
                {
                // charge identifies this run. The completion handler compares against it so it
                // clears _LoadTraitment only if no newer Reload has replaced it.
                lock (this)
                    _LoadTraitment = charge = c.ProgressTraitment;
                result = _ChargeListe(c, Args);
            }
            , delegate (Traitment t2)
            {
                Liste = result;

                GeneListeNonThread();
                lock (this)
                    if (_LoadTraitment == charge) _LoadTraitment = null;
            }
            , (t3, ee) =>
            {
                // A cancelled load is reported as handled. Any other exception is not.
                if (ee is CancelException) return true;
                return false;
            }
            , true
            );
        }

        /// <summary>
        /// Ends the running live query (if any). No effect else.
        /// </summary>
        public void CancelReload()
        {
            lock (this)
            {
                if (_LoadTraitment != null)
                {
                    _LoadTraitment.SystemCancel();
                    _LoadTraitment = null;
                }
            }
        }

        /// <summary>
        /// The class constructor.
        /// </summary>
        public BrowseMemLiveQuery()
        {
            UneLigneSur_2 = true; // Les LiveQuery sont forcément en mode ligne/2
        }

        readonly object _LoadMutex = new object();
        private List<T> _ChargeListe(ContexteMetier ContexteMetier, ConfType Args)
        {
            List<T> Items = new List<T>();
            var hasError = false;

            try
            {
                // _LoadMutex lets only one load run at a time, and the wait can be cancelled. The
                // matching Monitor.Exit is inside the try that follows, so it runs only once the
                // monitor is held.
                ContexteMetier.ProgressTraitment.CancelableEnterMonitor(_LoadMutex);
                try
                {
                    UIInformLoading(LoadPack.Translate("Chargement des informations depuis le central..."));

                    try
                    {
                        LiveQuery Query = new LiveQuery();
                        FormatQuery(ContexteMetier, Query, Args);

                        var ds = Query.Query(ContexteMetier.ProgressTraitment, SGBDM.Replicateur);

                        // A null result counts as an error. The finally block shows the error
                        // message and an empty list is returned.
                        if (ds == null)
                        {
                            hasError = true;
                            return new List<T>();
                        }
                        // The array has one slot per returned row. FillData may leave slots null,
                        // and those are skipped. For example, 5 rows with 2 left null give 3
                        // items.
                        T[] DataRow = new T[ds.lignes.Count];
                        FillData(ds.lignes, ref DataRow);

                        foreach (T row in DataRow)
                        {
                            if (row != null)
                            {
                                Items.Add(row);
                            }
                        }
                    }
                    finally
                    {
                        if (hasError) DisplayError("Impossible de récupérer les informations à partir du central !");
                        else this.UIInformLoaded();
                    }
                }
                finally { Monitor.Exit(_LoadMutex); }
            }
            catch (CancelException)
            { }
            return Items;
        }

        /// <summary>
        /// Fill Data. Must be implemented by derivated class in order to convert the query result rows into list items.
        /// </summary>
        /// <param name="Results"></param>
        /// <param name="DataRow"></param>
        protected abstract void FillData(List<string[]> Results, ref T[] DataRow);

        /// <summary>
        /// Prépare la requête envoyée au central.
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="Query"></param>
        /// <param name="Args">Special arg object : any instance of the wanted class can be passed, transfered to the data setup method.</param>
        protected abstract void FormatQuery(ContexteMetier ContexteMetier, LiveQuery Query, ConfType Args);
    }
}
