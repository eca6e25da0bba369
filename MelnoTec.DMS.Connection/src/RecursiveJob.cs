using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Basis für rekursive Verzeichniszugriffsmethoden.
    /// </summary>
    /// <typeparam name="U">Rekursive Methoden ausgelegt auf Dateisystem. (<see cref="MelnoTec.DMS.Connection.Types.FileSystemEntry"/>).</typeparam>
    internal abstract class RecursiveJob<U>
    {
        /// <summary>
        /// Ausgangspunkt der rekursiven Verarbeitung.
        /// </summary>
        private U m_parent;
        /// <summary>
        /// Ausführender Hintergrundjob.
        /// </summary>
        private BackgroundJob m_job;
        /// <summary>
        /// Wird beim Betreten eines Containers aufgerufen; 'false' überspringt den Container.
        /// </summary>
        public abstract bool EnterContainer(U entry);
        /// <summary>
        /// Kennzeicht für anzuwendenden Job.
        /// </summary>
        private Type[] m_types = new Type[] { };
        /// <summary>
        /// Pfad vom Start zurm aktuellen Element.
        /// </summary>
        public List<U> m_path = new List<U>();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public RecursiveJob()
        {
        }
        /// <summary>
        /// Ausgangspunkt der rekursiven Verarbeitung.
        /// </summary>
        public U Parent { get { return m_parent; } set { m_parent = value; } }
        /// <summary>
        /// Kennzeicht für anzuwendenden Job.
        /// </summary>
        public Type[] Types { set { this.m_types = value; } get { return m_types; } }
        /// <summary>
        /// Neue Id des Ausgangspunkts; wird zu Beginn von '<see cref="Run"/>' zurückgesetzt.
        /// </summary>
        public string ParentNewID { get; set; }
        /// <summary>
        /// Führt einen Job aus in dem der Verzeichnisbaum rekursiv gemäß den vorgegebenen internen Algorithmus durchsucht wird.
        /// </summary>
        public void Run()
        {
            // ParentNewID is reset even when the run exits early.
            this.ParentNewID = null;
            // Without a job, which supplies the cancel flag, or a starting point, nothing runs.
            if (this.Job == null || this.Parent == null)
                return;
            this.m_path.Clear();
            // A false from BeginIteration skips both the walk and EndIteration.
            if (!this.BeginIteration())
                return;
            // The result of the walk is ignored; EndIteration also runs after a cancellation.
            this.IterateContainer(Parent);
            this.EndIteration();
        }
        /// <summary>
        /// Gibt den Inhalt von 'm_job' zurück. Der Hintergrundjob liefert das Abbruchkennzeichen.
        /// </summary>
        public BackgroundJob Job { set { m_job = value; } get { return m_job; } }
        /// <summary>
        /// Durchsucht den Verzeichnisbaum rekursiv; wird von abgeleiteten Klassen implementiert.
        /// </summary>
        /// <param name="parent">Ausgangspunkt der Suche.</param>
        protected virtual bool IterateContainer(U parent)
        {
            // The base walks nothing; derived classes provide the recursion.
            return true;
        }
        /// <summary>
        /// Pfad vom Ausgangspunkt zum aktuellen Knoten.
        /// </summary>
        public List<U> Path { get { return m_path; } }
        /// <summary>
        /// Wird vor Beginn der Durchsuchung aufgerufen.
        /// </summary>
        /// <returns>'false' wenn die Durchsuchung nicht stattfinden soll.</returns>
        public virtual bool BeginIteration()
        {
            return true;
        }
        /// <summary>
        /// Wird nach Ende der Durchsuchung aufgerufen.
        /// </summary>
        public virtual void EndIteration()
        {
            
        }
        /// <summary>
        /// Wird für jeden untergeordneten Knoten aufgerufen, der kein Container ist.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public virtual void IterateChild(U entry)
        {

        }
        /// <summary>
        /// Wird beim Verlassen eines Containers aufgerufen.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public virtual void LeaveContainer(U entry)
        {

        }
        /// <summary>
        /// Wird mit allen untergeordneten Knoten eines Containers aufgerufen, bevor diese verarbeitet werden.
        /// </summary>
        /// <param name="entries">Die untergeordneten Knoten.</param>
        public virtual void ContainerChildren(IEnumerable<U> entries)
        {
            
        }
    }
}
