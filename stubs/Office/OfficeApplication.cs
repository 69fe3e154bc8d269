// Stand-in for Office: what Word, Excel and PowerPoint share here. A document is a file read at open; the
// user's actions (open, edit, save, save as, close) raise the host's events in Office's order and rename or
// destroy the document's windows as Office does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace OfficeStandIn
{
    public abstract class OfficeDocument : ComObject
    {
        private byte[] content;

        protected OfficeDocument(string path)
        {
            FullName = path;
            content = File.ReadAllBytes(path);
            Saved = true;
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public bool Saved { get; set; }

        public void edit()
        {
            content = content.Concat(Encoding.UTF8.GetBytes("edited " + DateTime.Now + "\n")).ToArray();
            Saved = false;
        }

        public void write(string path)
        {
            File.WriteAllBytes(path, content);
            if (path != FullName)
            {
                // Office renames the document and its windows at once
                FullName = path;
                renamed();
            }
            Saved = true;
        }

        /// <summary>Retitles the document's windows after its name changed.</summary>
        public abstract void renamed();

        public abstract void destroyWindows();
    }

    public abstract class OfficeApplication : ComObject
    {
        private readonly List<OfficeDocument> documents = new List<OfficeDocument>();
        private readonly int notFoundError;

        protected OfficeApplication(int notFoundError)
        {
            this.notFoundError = notFoundError;
        }

        protected OfficeDocument Active { get; private set; }

        public OfficeDocument[] getDocuments()
        {
            lock (documents)
            {
                return documents.ToArray();
            }
        }

        public OfficeDocument find(string path)
        {
            string fullName = Path.GetFullPath(path);
            return getDocuments().FirstOrDefault(d => d.FullName == fullName);
        }

        /// <summary>Opens the file as Office does: a missing file fails with a COMException.</summary>
        public OfficeDocument open(string path)
        {
            string fullName = Path.GetFullPath(path);
            if (!File.Exists(fullName))
            {
                throw new COMException(string.Format("Sorry, we couldn't find {0}.", fullName), notFoundError);
            }
            OfficeDocument document = find(fullName);
            if (document == null)
            {
                document = create(fullName);
                lock (documents)
                {
                    documents.Add(document);
                }
                Active = document;
                opened(document);
            }
            return document;
        }

        public void edit(OfficeDocument document)
        {
            Active = document;
            document.edit();
        }

        public void save(OfficeDocument document, string newPath)
        {
            Active = document;
            if (beforeSave(document, newPath != null))
            {
                return;
            }
            document.write(newPath == null ? document.FullName : Path.GetFullPath(newPath));
        }

        public void close(OfficeDocument document)
        {
            Active = document;
            // Closing never prompts and never writes, so unsaved edits are dropped, where Office
            // asks whether to save them.
            if (beforeClose(document))
            {
                return;
            }
            closeFinal(document);
            document.destroyWindows();
            lock (documents)
            {
                documents.Remove(document);
                Active = documents.LastOrDefault();
            }
            closed(document);
        }

        /// <summary>Makes the document and its windows.</summary>
        protected abstract OfficeDocument create(string fullName);

        protected abstract void opened(OfficeDocument document);

        /// <returns>true when a handler cancelled the save</returns>
        protected abstract bool beforeSave(OfficeDocument document, bool saveAsUI);

        /// <returns>true when a handler cancelled the close</returns>
        protected virtual bool beforeClose(OfficeDocument document)
        {
            return false;
        }

        protected virtual void closeFinal(OfficeDocument document)
        {
        }

        protected virtual void closed(OfficeDocument document)
        {
        }
    }
}
