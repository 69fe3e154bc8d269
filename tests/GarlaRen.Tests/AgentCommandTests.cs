using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using GarlaRen.PipeClient;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace GarlaRen.Tests
{
    /// <summary>The agent's messages through the add-in's pipe server, as its listener hands them on.</summary>
    public class AgentCommandTests
    {
        /// <summary>
        /// Builds the wire form. For example, message("MSG_IN_GET_STATE", "") gives *&lt;message
        /// type="MSG_IN_GET_STATE"&gt;&lt;/message&gt;. Type and body go in unescaped, so body must
        /// already be XML.
        /// </summary>
        private static string message(string type, string body)
        {
            return "*<message type=\"" + type + "\">" + body + "</message>";
        }

        /// <summary>
        /// Copies the windowId and documentId elements of a FILE_OPENED message as XML text, so a
        /// command addresses the same window and document.
        /// </summary>
        private static string ids(XElement opened)
        {
            return opened.Element("windowId").ToString() + opened.Element("documentId");
        }

        /// <summary>
        /// Returns the last FILE_OPENED message that waitFor yields; its ids are what later
        /// messages use.
        /// </summary>
        private static XElement open(Session session, string path)
        {
            session.run("open " + path);
            return session.waitFor("FILE_OPENED").Last();
        }

        [Fact]
        public void openDocumentOpensTheFile()
        {
            using (Session session = new Session("word").start())
            {
                string a = session.file("a.docx");
                Assert.Equal("OK", session.Server.processMessage(message("MSG_IN_OPENDOCUMENT", "<documentFullName>" + a + "</documentFullName>")));
                Assert.Equal(a, (string)session.waitFor("FILE_OPENED").Single().Element("documentFullName"));
                Assert.NotNull(session.Host.Application.find(a));
            }
        }

        [Fact]
        public void closeWindowClosesTheDocumentUnsaved()
        {
            using (Session session = new Session("word").start())
            {
                string a = session.file("a.docx");
                XElement opened = open(session, a);
                session.run("edit " + a);

                Assert.Equal("OK", session.Server.processMessage(message("MSG_IN_CLOSEWINDOW", ids(opened))));

                Assert.Equal(a, (string)session.waitFor("FILE_CLOSED").Single().Element("documentFullName"));
                Assert.Null(session.Host.Application.find(a));
                Assert.Equal("a.docx", System.IO.File.ReadAllText(a));
            }
        }

        [Fact]
        public void configureSetsTheConfigurationAndLogLevels()
        {
            using (Session session = new Session("word").start())
            {
                // The logger is fetched before configuring so the finally can set its level back
                // to null. A null level makes it inherit again and keeps WARN out of other tests.
                Logger excelLogger = (Logger)LogManager.GetLogger(Loggers.LOGGER_EXCELAPP).Logger;
                try
                {
                    // The logConfig names ExcelLogger at WARN, which must land on the logger named
                    // by Loggers.LOGGER_EXCELAPP.
                    Assert.Equal("OK", session.Server.processMessage(message("MSG_IN_CONFIGURE",
                        "<logFolder>/tmp/logs</logFolder><version>4.1</version><internalErrorMessage>Sorry</internalErrorMessage>"
                        + "<logConfig><logName>ExcelLogger</logName><logLevel>WARN</logLevel></logConfig>")));

                    PluginConfig configuration = session.Host.AddIn.Configuration;
                    Session.Assert(() => configuration.InternalErrorMessage == "Sorry", "the configuration");
                    Assert.Equal("/tmp/logs", configuration.LogFolder);
                    Assert.Equal("4.1", configuration.Version);
                    Assert.Equal(Level.Warn, excelLogger.Level);
                }
                finally
                {
                    excelLogger.Level = null;
                }
            }
        }

        [Fact]
        public void getStateRepliesWithTheTrackedDocuments()
        {
            using (Session session = new Session("word").start())
            {
                string a = session.file("a.docx");
                XElement opened = open(session, a);

                string reply = session.Server.processMessage(message("MSG_IN_GET_STATE", ""));

                // The reply is an asterisk followed by XML, so Substring(1) drops the asterisk
                // before parsing.
                XElement state = XElement.Parse(reply.Substring(1));
                Assert.Equal("STATE_RESTORE", (string)state.Attribute("type"));
                XElement document = state.Element("document");
                Assert.Equal(a, (string)document.Element("documentFullName"));
                Assert.Equal((string)opened.Element("documentId"), (string)document.Element("documentId"));
                // A document that was just opened and not edited is reported as STATUS_SAVED.
                Assert.Equal("STATUS_SAVED", (string)document.Element("documentStatus"));
            }
        }

        [Fact]
        public void debugDataRepliesWithTheWindowHandlersAndDocuments()
        {
            using (Session session = new Session("excel").start())
            {
                string a = session.file("a.xlsx");
                XElement opened = open(session, a);
                session.run("edit " + a);
                // Confirms through the handler that the edit registered as STATUS_EDITED before
                // the debug data is requested.
                Session.Assert(() => session.Handler.getWindowHandlers().Single().getDocuments().Single().DocumentStatus == DocumentStatus.STATUS_EDITED, "edited");

                string reply = session.Server.processMessage(message("MSG_IN_DEBUG_DATA", ""));

                // Mono cannot list a process's threads: the reply ends there with the error
                Assert.StartsWith("*<debug>", reply);
                // Only the winhandlers element is cut out and parsed. end is the index just past
                // the closing tag, so the length taken runs from the opening tag to there.
                int end = reply.IndexOf("</winhandlers>") + "</winhandlers>".Length;
                XElement handler = XElement.Parse(reply.Substring(reply.IndexOf("<winhandlers>"), end - reply.IndexOf("<winhandlers>"))).Element("winhandler");
                Assert.Equal((string)opened.Element("windowId"), (string)handler.Attribute("id"));
                Assert.Equal("ExcelWindowHandler", (string)handler.Attribute("type"));
                XElement document = handler.Element("documents").Element("document");
                Assert.Equal(a, (string)document.Element("fullName"));
                Assert.Equal("STATUS_EDITED", (string)document.Element("status"));
            }
        }

        /// <summary>
        /// Each row gives a dialog message, an extra body, the button to press and the answer
        /// expected back. The answer is null where nothing may be sent.
        /// </summary>
        [Theory]
        [InlineData("MSG_IN_MESSAGEBOX", "<buttons>YesNo</buttons>", DialogResult.No, "DIALOG_CLOSED")]
        [InlineData("MSG_IN_DIALOG_LOCK", "<alwaysLockButton>Lock for good</alwaysLockButton>", DialogResult.Yes, "FILELOCK_ALWAYS")]
        [InlineData("MSG_IN_DIALOG_LOCK", "", DialogResult.Cancel, "FILELOCK_CANCELED")]
        [InlineData("MSG_IN_DIALOG_FILEUPDATED", "", DialogResult.OK, "FILEUPDATE_OK")]
        [InlineData("MSG_IN_DIALOG_FILEUPDATED_UNMODIFIED", "", DialogResult.Ignore, "FILEUPDATE_IGNORED")]
        [InlineData("MSG_IN_DIALOG_ALERT_LOCKED", "", DialogResult.OK, null)]
        public void aDialogAnswersWithTheButtonPressed(string type, string body, DialogResult pressed, string answer)
        {
            using (Session session = new Session("word").start())
            {
                XElement opened = open(session, session.file("a.docx"));

                // The caption carries the message type so the dialog can be found by its title
                // among the open forms.
                Assert.Equal("OK", session.Server.processMessage(message(type,
                    ids(opened) + "<caption>GarlaRen " + type + "</caption><text>The file is locked by another user</text><icon>Warning</icon>" + body)));

                Form dialog = waitForDialog("GarlaRen " + type);
                // Mono's message box answers through its buttons' texts
                Button button = buttons(dialog).Single(b => b.DialogResult == pressed || b.Text == pressed.ToString());
                // Every button must lie inside the dialog's client area, with each button's
                // rectangle mapped through screen coordinates into the dialog's. The check runs
                // through Invoke because controls belong to the thread that created them.
                dialog.Invoke(new Action(() => Assert.All(buttons(dialog), b =>
                    Assert.True(dialog.ClientRectangle.Contains(dialog.RectangleToClient(b.RectangleToScreen(b.ClientRectangle))), b.Text + " lies outside the dialog"))));
                // The click also runs on the dialog's thread.
                dialog.Invoke(new Action(button.PerformClick));
                // The test goes on only once no form is open, which shows the click closed the
                // dialog.
                Session.Assert(() => Application.OpenForms.Count == 0, "the dialog to close");
                if (answer == null)
                {
                    // For the alert, after settling, none of the answers the other dialogs send
                    // may have been sent.
                    Session.settle();
                    Assert.DoesNotContain(new[] { "DIALOG_CLOSED", "FILELOCK_REQUESTED", "FILEUPDATE_OK" }, t => session.sent(t).Any());
                    return;
                }
                XElement sent = session.waitFor(answer).Single();
                Assert.Equal((string)opened.Element("documentId"), (string)sent.Element("documentId"));
                Assert.Equal((string)opened.Element("windowId"), (string)sent.Element("windowId"));
                // The message box answer also names the button pressed, No in the YesNo row.
                if (answer == "DIALOG_CLOSED")
                {
                    Assert.Equal("No", (string)sent.Element("dialogResult"));
                }
            }
        }

        /// <summary>
        /// The first condition stores the form with the exact caption in dialog as it is evaluated.
        /// Once it holds, the second condition can check that same form's handle and visibility.
        /// </summary>
        private static Form waitForDialog(string caption)
        {
            Form dialog = null;
            Session.Assert(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption)) != null, caption);
            Session.Assert(() => dialog.IsHandleCreated && dialog.Visible, "a visible dialog");
            return dialog;
        }

        /// <summary>
        /// Collects buttons at any depth. Each child contributes itself if it is a Button, then the
        /// buttons found by recursing into its own children, so buttons inside panels count.
        /// </summary>
        private static Button[] buttons(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => (c is Button ? new[] { (Button)c } : new Button[0]).Concat(buttons(c))).ToArray();
        }

        [Fact]
        public void aMessageThatIsNotValidChangesNothing()
        {
            using (Session session = new Session("word").start())
            {
                string a = session.file("a.docx");
                XElement opened = open(session, a);
                // The windowId element alone, reused to build a close without documentId and a
                // message box whose documentId is untracked.
                string window = opened.Element("windowId").ToString();

                // Each of these is rejected: text that is not XML, a message without a type, an
                // unknown type, an open with documentName instead of documentFullName, and a close
                // with no documentId.
                Assert.Equal("NOT_VALID", session.Server.processMessage("*not xml"));
                Assert.Equal("NOT_VALID", session.Server.processMessage("*<message><documentFullName>" + a + "</documentFullName></message>"));
                Assert.Equal("NOT_VALID", session.Server.processMessage(message("MSG_IN_REBOOT", "")));
                Assert.Equal("NOT_VALID", session.Server.processMessage(message("MSG_IN_OPENDOCUMENT", "<documentName>b.docx</documentName>")));
                Assert.Equal("NOT_VALID", session.Server.processMessage(message("MSG_IN_CLOSEWINDOW", window)));
                // ids the add-in does not track: valid, and nothing shown or closed
                Assert.Equal("OK", session.Server.processMessage(message("MSG_IN_CLOSEWINDOW", "<windowId>1</windowId>" + opened.Element("documentId"))));
                Assert.Equal("OK", session.Server.processMessage(message("MSG_IN_MESSAGEBOX", window + "<documentId>1</documentId><caption>x</caption>")));

                Session.settle();
                // Only a stays open, no close or dialog message was sent and no form shows. So
                // neither the rejected messages nor the untracked ids had any effect.
                Assert.Equal(new[] { a }, session.Host.Application.getDocuments().Select(d => d.FullName));
                Assert.Empty(session.sent("FILE_CLOSED"));
                Assert.Empty(session.sent("DIALOG_CLOSED"));
                Assert.Equal(0, Application.OpenForms.Count);
            }
        }
    }
}
