/*
 * Matches a native Word document window to a Word.Document. For each open document it enumerates
 * the child windows of the main window, handing the callback the document's file name without
 * extension and the wanted handle through a GCHandle. It returns the first document after which
 * HandleOut is non-zero. The logFound flag is cleared on a match and set again only when a search
 * returns null. So after a success, neither the start nor the found debug line is logged again
 * until a search fails.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace GarlaRen.WordHandling
{
    partial class WordAppHandler
    {
        /// <summary>
        /// Finds the open Word document whose document window is documentHWND inside the main window windowHWND.
        /// </summary>
        public Word.Document findWordDocument(IntPtr windowHWND, IntPtr documentHWND)
        {
            if (logger.IsDebugEnabled && logFound)
            {
                logger.Debug(string.Format("Finding native document for windowId:{0} and documentId:{1}...",
                    windowHWND.ToString(), documentHWND.ToString()));
            }

            // A main window with no handler is not searched, and the method returns null.
            IWindowHandler windowHandler = findWindowHandler(windowHWND);

            if (windowHandler != null)
            {
                Word.Documents documents = wordApp.Documents;

                try
                {
                    foreach (Word.Document doc in documents)
                    {
                        EnumChildWindowsSearchData enumChildWindowsData = new EnumChildWindowsSearchData();
                        enumChildWindowsData.Name = Path.GetFileNameWithoutExtension(doc.Name);
                        enumChildWindowsData.Handle = documentHWND;

                        // The GCHandle lets the callback get the search data back from the IntPtr.
                        // It is freed in finally, even on the path that returns the document.
                        GCHandle gcHandle = GCHandle.Alloc(enumChildWindowsData);

                        try
                        {
                            Win32API.EnumChildWindows(windowHWND, EnumChildWindowsCallback_findWordDocument, GCHandle.ToIntPtr(gcHandle));

                            if (enumChildWindowsData.HandleOut != IntPtr.Zero)
                            {
                                if (logger.IsDebugEnabled && logFound)
                                {
                                    logFound = false;
                                    logger.Debug(string.Format("Native document for windowId:{0} and documentId:{1} found",
                                        windowHWND.ToString(), documentHWND.ToString()));
                                }

                                // The matching document is returned unreleased, so the caller owns
                                // its reference. The documents tested before it were already
                                // released.
                                return doc;
                            }
                        }
                        finally
                        {
                            gcHandle.Free();
                        }

                        // Each document that does not match is released before the next one is
                        // tried.
                        Marshal.ReleaseComObject(doc);
                    }
                }
                finally
                {
                    // The Documents collection is released whether a document was found or not.
                    Marshal.ReleaseComObject(documents);
                }
            }

            logFound = true;
            return null;
        }
    }
}
