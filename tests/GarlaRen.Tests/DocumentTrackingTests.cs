/*
 * Tests the add-in's document tracking in Word, Excel and PowerPoint through Session, which loads
 * the add-in into a host, runs text commands such as open, edit, save, saveas and close, and reads
 * back the pipe messages the add-in logged. Each test acts, then checks message types, document
 * names, ids and the pipe used. Some tests destroy document windows from open events to see what
 * happens when a window goes before the add-in finds it, and read the handlers' private thread
 * field by reflection. Tests that change the agent's registry value rely on Session.Dispose to
 * restore it.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using GarlaRen.PipeClient;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace GarlaRen.Tests
{
    public class DocumentTrackingTests
    {
        [Theory]
        [InlineData("word", ".docx")]
        [InlineData("excel", ".xlsx")]
        [InlineData("powerpoint", ".pptx")]
        public void reportsTheUsersDocuments(string program, string extension)
        {
            using (Session session = new Session(program).start())
            {
                // a and b are written into the session's temporary folder; c is only a path in
                // that folder, which saveas creates.
                string a = session.file("a" + extension), b = session.file("b" + extension);
                string c = a.Replace("a" + extension, "c" + extension);
                Assert.Null(session.run("open " + a));
                Assert.Null(session.run("open " + b));
                // Waits for two FILE_OPENED messages; they are compared in send order, so a's
                // message must come before b's.
                var opened = session.waitFor("FILE_OPENED", 2);
                Assert.Equal(new[] { a, b }, opened.Select(m => (string)m.Element("documentFullName")));
                // Kept so every later message can be checked against the documentId and windowId
                // given at open.
                XElement openedA = opened[0], openedB = opened[1];

                session.run("edit " + a);
                var edited = session.waitFor("FILE_EDITED").Single();
                Assert.Equal(a, (string)edited.Element("documentFullName"));
                sameDocument(openedA, edited);

                session.run("save " + a);
                var saved = session.waitFor("FILE_SAVED").Single();
                Assert.Equal(a, (string)saved.Element("documentFullName"));
                sameDocument(openedA, saved);

                // After the rename the message carries both names, while its ids must still be
                // those of a's open message.
                session.run("saveas " + a + " " + c);
                var savedAs = session.waitFor("FILE_SAVED_AS").Single();
                Assert.Equal(a, (string)savedAs.Element("documentFullNameOld"));
                Assert.Equal(c, (string)savedAs.Element("documentFullNameNew"));
                sameDocument(openedA, savedAs);

                session.run("close " + c);
                var closed = session.waitFor("FILE_CLOSED");
                Assert.Equal(c, (string)closed[0].Element("documentFullName"));
                sameDocument(openedA, closed[0]);
                // Waits 2.5 seconds, two handler polls, so a wrong close report for b would be
                // logged before the negative check.
                Session.settle();
                Assert.DoesNotContain(session.sent("FILE_CLOSED"), m => (string)m.Element("documentFullName") == b);

                session.run("close " + b);
                // Session.Assert polls for up to ten seconds; b's close may be reported later than
                // the command returns.
                Session.Assert(() => session.sent("FILE_CLOSED").Any(m => (string)m.Element("documentFullName") == b), "b closed");
                sameDocument(openedB, session.sent("FILE_CLOSED").Last());
                // Only the one edit of a may report FILE_EDITED; the save, saveas and closes add
                // none.
                Assert.Single(session.sent("FILE_EDITED"));
            }
        }

        /// <summary>
        /// Ids are compared as strings, so both missing (null and null) would also pass.
        /// </summary>
        private static void sameDocument(XElement expected, XElement actual)
        {
            Assert.Equal((string)expected.Element("documentId"), (string)actual.Element("documentId"));
            Assert.Equal((string)expected.Element("windowId"), (string)actual.Element("windowId"));
        }

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        /// <summary>Destroys the windows of that class, as when they go before the add-in hears of their document.</summary>
        private static void destroyWindows(string className)
        {
            // Walks the desktop's child windows and their children; the inner callback returns
            // false right after a successful destroy, so at most one match per frame is destroyed.
            Win32API.EnumChildWindows(IntPtr.Zero, (frame, p) =>
            {
                Win32API.EnumChildWindows(frame, (hwnd, q) =>
                {
                    StringBuilder name = new StringBuilder(100);
                    Win32API.GetClassName(hwnd, name, name.Capacity);
                    // DestroyWindow runs only for a matching class name; class names longer than
                    // the 100-character buffer are cut off and would not match.
                    return !(name.ToString() == className && DestroyWindow(hwnd));
                }, IntPtr.Zero);
                return true;
            }, IntPtr.Zero);
        }

        [Fact]
        public void aDocumentFoundWithoutItsWindowIsNotTracked()
        {
            // Not started yet, so the DocumentOpen handler is attached before the add-in loads.
            using (Session session = new Session("word"))
            {
                ((Word.Application)session.Host.Application).DocumentOpen += doc => destroyWindows("_WwB");
                session.start();

                session.run("open " + session.file("a.docx"));

                // A document whose window is gone must produce no message and leave no window
                // handler.
                Assert.Empty(session.sent("FILE_OPENED"));
                Assert.Empty(session.Handler.getWindowHandlers());
            }
        }

        [Theory]
        [InlineData("excel", ".xlsx")]
        [InlineData("powerpoint", ".pptx")]
        public void stopEndsTheHandlerOfAWindowWhoseDocumentWasNotFound(string program, string extension)
        {
            using (Session session = new Session(program))
            {
                // the handler for the main window stays paused: it is resumed only with a document
                if (program == "excel")
                    ((Excel.Application)session.Host.Application).WorkbookOpen += wb => destroyWindows("EXCEL7");
                else
                    ((PowerPoint.Application)session.Host.Application).PresentationOpen += ppt => destroyWindows("mdiClass");
                session.start();
                session.run("open " + session.file("a" + extension));
                Assert.Empty(session.sent("FILE_OPENED"));
                // Single throws unless exactly one window handler remains; its private thread is
                // captured to check after stop.
                var thread = (System.Threading.Thread)Session.field(session.Handler.getWindowHandlers().Single(), "thread");

                session.stop();

                // Checked once, without polling, so the thread must already have ended when stop
                // returns.
                Assert.False(thread.IsAlive);
            }
        }

        [Fact]
        public void withoutTheAgentsKeyDocumentsAreReportedOnTheDefaultPipe()
        {
            using (Session session = new Session("word"))
            {
                // The key exists because the Session constructor sets it; Dispose sets the value
                // again afterwards.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Calrofen\DI");
                session.start();

                session.run("open " + session.file("a.docx"));

                // The pipe attribute is the name Session.sent takes from the log line.
                Assert.Equal(AgentPipeClient.PIPE_NAME, (string)session.waitFor("FILE_OPENED").Single().Attribute("pipe"));
            }
        }

        [Fact]
        public void aMessageThatFailsToSendLeavesThePipeToTheNext()
        {
            // A fresh name per run keeps this server from clashing with any other pipe.
            string pipe = "garlaren-" + Guid.NewGuid().ToString("N");
            int accepted = 0;
            // an agent on the document's pipe; under Mono the message read mode fails once connected
            var agent = new System.Threading.Thread(() =>
            {
                // Accepts two connections in turn with one instance each and disposes each one
                // without reading; accepted counts the connections.
                for (int i = 0; i < 2; i++)
                {
                    using (var server = new NamedPipeServerStream(pipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte))
                    {
                        server.WaitForConnection();
                        System.Threading.Interlocked.Increment(ref accepted);
                    }
                }
            }) { IsBackground = true };
            agent.Start();
            using (Session session = new Session("word"))
            {
                // Set before start so the add-in sends this session's messages on the test's pipe.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Calrofen\DI", "DI41", pipe);
                session.start();
                string a = session.file("a.docx");
                session.run("open " + a);
                session.waitFor("FILE_OPENED");

                session.run("edit " + a);

                session.waitFor("FILE_EDITED");
                // The first connection is closed unread, yet the edit must still reach the pipe as
                // a second connection.
                Session.Assert(() => accepted == 2, "the second message on the agent's pipe");
            }
        }

        [Theory]
        [InlineData("word", ".docx")]
        [InlineData("excel", ".xlsx")]
        public void fileEditedIsSentOnlyFromTheSavedState(string program, string extension)
        {
            using (Session session = new Session(program).start())
            {
                string a = session.file("a" + extension);
                session.run("open " + a);
                session.waitFor("FILE_OPENED");
                session.run("edit " + a);
                session.waitFor("FILE_EDITED");
                // A second edit while already edited must not send another FILE_EDITED.
                session.run("edit " + a);
                Session.settle();
                Assert.Single(session.sent("FILE_EDITED"));
                Assert.Equal(DocumentStatus.STATUS_EDITED, session.Handler.getWindowHandlers().Single().getDocuments().Single().DocumentStatus);

                session.run("save " + a);
                // Polls because the saved status is set by the window handler some time after the
                // save command.
                Session.Assert(() => session.Handler.getWindowHandlers().Single().getDocuments().Single().DocumentStatus == DocumentStatus.STATUS_SAVED, "saved");
                session.run("edit " + a);
                // Counts all messages, so two means the edit after the save reported again.
                session.waitFor("FILE_EDITED", 2);
            }
        }

        [Theory]
        [InlineData("word", ".docx")]
        [InlineData("powerpoint", ".pptx")]
        public void aWindowHandlerEndsWhenItsLastDocumentCloses(string program, string extension)
        {
            using (Session session = new Session(program).start())
            {
                string a = session.file("a" + extension);
                session.run("open " + a);
                session.waitFor("FILE_OPENED");
                // Handler and thread are captured now because the handler is removed once its last
                // document closes.
                IWindowHandler handler = session.Handler.getWindowHandlers().Single();
                var thread = (System.Threading.Thread)Session.field(handler, "thread");

                session.run("close " + a);

                Session.Assert(() => !thread.IsAlive, "the window handler's end");
                Assert.Empty(session.Handler.getWindowHandlers());
                // The captured handler's own document list must also be empty.
                Assert.Empty(handler.getDocuments());
            }
        }

        [Fact]
        public void stopReportsTheOpenDocumentsClosed()
        {
            using (Session session = new Session("powerpoint").start())
            {
                string a = session.file("a.pptx"), b = session.file("b.pptx");
                session.run("open " + a);
                session.run("open " + b);
                session.waitFor("FILE_OPENED", 2);

                session.stop();

                // Sorted because close order isn't checked; the names differ only in a and b, so
                // sorting gives a, b.
                Assert.Equal(new[] { a, b }, session.sent("FILE_CLOSED").Select(m => (string)m.Element("documentFullName")).OrderBy(n => n));
                // The unload message must follow stop as well.
                session.waitFor("ADDIN_UNLOADED");
            }
        }
    }
}
