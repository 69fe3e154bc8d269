/*
 * Checks the add-in's lifecycle through a Session for each host program. After start, the handler
 * is running and exactly one ADDIN_LOADED names the application and a pipe name of GarlaRen- plus
 * that application. After stop, the handler and the thread of the window handler for an opened
 * document have ended, and ADDIN_UNLOADED is sent.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace GarlaRen.Tests
{
    public class AddInTests
    {
        [Theory]
        [InlineData("word", "WINWORD")]
        [InlineData("excel", "EXCEL")]
        [InlineData("powerpoint", "POWERPOINT")]
        public void connectingStartsTheHandlerAndAnnouncesTheAddin(string program, string application)
        {
            using (Session session = new Session(program).start())
            {
                Assert.True(session.Handler.Running);
                var loaded = session.waitFor("ADDIN_LOADED").Single();
                Assert.Equal(application, (string)loaded.Attribute("application"));
                Assert.Equal("GarlaRen-" + application, (string)loaded.Element("pipeName"));
            }
        }

        [Fact]
        public void disconnectingStopsTheHandlerThreadsAndAnnouncesTheUnload()
        {
            using (Session session = new Session("word").start())
            {
                session.run("open " + session.file("a.docx"));
                session.waitFor("FILE_OPENED");
                // The thread is read from the handler's field named thread by name, so renaming
                // that field breaks this test.
                Thread thread = (Thread)Session.field(session.Handler.getWindowHandlers().Single(), "thread");
                Assert.True(thread.IsAlive);

                session.stop();

                Assert.False(session.Handler.Running);
                Assert.False(thread.IsAlive);
                session.waitFor("ADDIN_UNLOADED");
            }
        }
    }
}
