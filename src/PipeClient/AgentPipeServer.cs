/*
 * Runs the named-pipe server through which the agent sends messages. Each connection carries one
 * request: the server reads it, parses it as XML into an AgentMessage, writes that message's reply
 * at once and closes the connection. The message itself is queued to run later on the thread of
 * its operation context. Listening restarts from each connection callback, and one STA thread per
 * context executes that context's messages in arrival order. stop ends listening, lets each
 * context thread finish its queue and waits for those threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Xml;
using log4net;

namespace GarlaRen.PipeClient
{
    public class AgentPipeServer
    {
        /// <summary>
        /// Read chunk size; a longer message is read in several chunks, e.g. 10000 bytes as 4096,
        /// 4096 and 1808.
        /// </summary>
        private const int BUFFER_SIZE = 4096;

        private readonly ILog logger;
        private readonly AgentPipeConnection connection;
        /// <summary>
        /// Guards waitingStream, contextQueues and contextThreads, and orders stop against listen
        /// and queueMessage.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Volatile so connectionCallback on a pool thread reads it without the lock.
        /// </summary>
        private volatile bool running = false;
        /// <summary>
        /// The instance currently waiting for a client, kept so stop can close it and end the
        /// pending wait.
        /// </summary>
        private NamedPipeServerStream waitingStream;
        // one STA thread per message operation context: a dialog open in one context does not hold up another
        private readonly Dictionary<string, BlockingCollection<AgentMessage>> contextQueues = new Dictionary<string, BlockingCollection<AgentMessage>>();
        /// <summary>
        /// Kept so stop can join every context thread.
        /// </summary>
        private readonly List<Thread> contextThreads = new List<Thread>();

        public AgentPipeServer(AgentPipeConnection connection)
        {
            this.connection = connection;
            this.logger = connection.AppHandler.Connect.Logger;
        }

        public AgentPipeConnection AgentConnection
        {
            get { return connection; }
        }

        public void start()
        {
            // Set before the first listen, which returns at once while running is false.
            running = true;
            listen();
        }

        /// <summary>
        /// Opens a new server instance and starts an asynchronous wait for one client. The running
        /// check and the wait start share the lock with stop, so no new wait can begin after stop
        /// has closed the waiting stream. If creating or waiting fails, the error is logged and no
        /// wait is pending, so no further client is accepted.
        /// </summary>
        private void listen()
        {
            lock (_lock)
            {
                if (!running)
                {
                    return;
                }
                NamedPipeServerStream stream = null;
                try
                {
                    stream = new NamedPipeServerStream(connection.PipeServerName, PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                    waitingStream = stream;
                    stream.BeginWaitForConnection(new AsyncCallback(connectionCallback),
                        new AsyncPipeOperationData(new byte[BUFFER_SIZE], stream));
                }
                catch (Exception e)
                {
                    logger.Error(string.Format("Could not listen on pipe {0}, message: {1}", connection.PipeServerName, e.Message));
                    waitingStream = null;
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
        }

        private void connectionCallback(IAsyncResult result)
        {
            // Runs on a thread-pool thread when a client connects or when the waiting stream is
            // closed.
            AsyncPipeOperationData data = (AsyncPipeOperationData)result.AsyncState;
            // listen for the next client first, so that a failed connection does not end the listening
            listen();
            try
            {
                data.Stream.EndWaitForConnection(result);
                serve(data);
            }
            catch (Exception e)
            {
                // after stop() this is the waiting stream it closed
                if (running)
                {
                    logger.Error(string.Format("Error on pipe {0}, message: {1}", connection.PipeServerName, e.Message));
                }
            }
            finally
            {
                // Each connection serves exactly one message and is then closed.
                data.Stream.Close();
            }
        }

        private void serve(AsyncPipeOperationData data)
        {
            NamedPipeServerStream stream = data.Stream;
            MemoryStream received = new MemoryStream();
            do
            {
                // IsMessageComplete turns true once the last chunk of the current message has been
                // read.
                int count = stream.Read(data.Buffer, 0, data.Buffer.Length);
                received.Write(data.Buffer, 0, count);
            } while (!stream.IsMessageComplete);

            // Requests and replies are both UTF-16 little-endian text.
            string reply = processMessage(Encoding.Unicode.GetString(received.ToArray()));

            byte[] bytes = Encoding.Unicode.GetBytes(reply);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// A single leading '*' is dropped before parsing. Text that is not well-formed XML is
        /// logged and passed on as a null document. The reply is built before the message is
        /// queued, so the client gets it without waiting for the message to run, which may show a
        /// dialog.
        /// </summary>
        public string processMessage(string text)
        {
            if (text.StartsWith("*", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.LoadXml(text);
            }
            catch (XmlException e)
            {
                logger.Warn(string.Format("Cannot parse message on pipe {0}: {1}", connection.PipeServerName, e.Message));
                xml = null;
            }
            AgentMessage message = AgentMessage.createMessage(xml);
            string reply = message.getReply(this);
            queueMessage(message);
            return reply;
        }

        /// <summary>
        /// The first message of a context creates its queue and thread; later messages in that
        /// context only join the queue, so they run one at a time in order while other contexts
        /// carry on.
        /// </summary>
        private void queueMessage(AgentMessage message)
        {
            string context = message.messageOperationContext();
            lock (_lock)
            {
                BlockingCollection<AgentMessage> queue;
                if (!contextQueues.TryGetValue(context, out queue))
                {
                    queue = new BlockingCollection<AgentMessage>();
                    contextQueues.Add(context, queue);
                    Thread thread = new Thread(() => executeMessages(queue));
                    thread.Name = "AgentPipeServer:" + context;
                    // Background, so these threads do not keep the process alive.
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    contextThreads.Add(thread);
                    thread.Start();
                }
                queue.Add(message);
            }
        }

        private void executeMessages(BlockingCollection<AgentMessage> queue)
        {
            // The loop ends once CompleteAdding has been called and the queue is empty; a failing
            // message is logged and the next one still runs.
            foreach (AgentMessage message in queue.GetConsumingEnumerable())
            {
                try
                {
                    message.executeMessage(this);
                }
                catch (Exception e)
                {
                    logger.Error(string.Format("Error executing {0} on thread {1}, message: {2}",
                        message.GetType().Name, Thread.CurrentThread.Name, e.Message));
                }
            }
        }

        /// <summary>
        /// Clears running and closes the waiting stream under the lock, then completes each queue
        /// so its thread finishes the messages already queued and exits. Joining happens outside
        /// the lock, up to two seconds per thread, so with three threads stop can wait up to six
        /// seconds; a thread still busy is only logged.
        /// </summary>
        public void stop()
        {
            logger.Info(string.Format("Stopping AgentPipeServer..."));
            Thread[] threads;
            lock (_lock)
            {
                running = false;
                if (waitingStream != null)
                {
                    waitingStream.Close();
                    waitingStream = null;
                }
                foreach (BlockingCollection<AgentMessage> queue in contextQueues.Values)
                {
                    queue.CompleteAdding();
                }
                // a message arriving after this starts its context afresh
                contextQueues.Clear();
                threads = contextThreads.ToArray();
                contextThreads.Clear();
            }
            logger.Info(string.Format("Waiting for message threads to finish..."));
            foreach (Thread t in threads)
            {
                if (!t.Join(2000))
                {
                    logger.Warn(string.Format("Message thread {0} failed to stop, a dialog may be open", t.Name));
                }
            }
            logger.Info(string.Format("AgentPipeServer stopped successfully"));
        }
    }
}
