/*
 * Sends the add-in's messages to named pipes on the local machine, opening a new connection for
 * each message and encoding text as UTF-16. Each pipe name has a binary semaphore that a send must
 * take within 100 ms. If connecting or writing fails with a timeout or an I/O error, the semaphore
 * stays taken and a background thread retries every five seconds with a fresh state restore
 * message. Until that thread gets a reply and releases the semaphore, further messages to that
 * pipe are logged and dropped. stop sets a shutdown flag, then interrupts and joins those threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Pipes;
using System.Security.Principal;
using System.IO;
using log4net;

namespace GarlaRen.PipeClient
{
    public class AgentPipeClient
    {
        /// <summary>
        /// Fixed pipe name that AgentPipeConnection uses for the add-in loaded and unloaded
        /// messages.
        /// </summary>
        public static readonly string PIPE_NAME = "calrofen41adi";

        private readonly ILog logger;
        private readonly AgentPipeConnection connection;
        /// <summary>
        /// Volatile because stop sets it while other threads call queueMessage. Once it is true,
        /// queueMessage returns before touching any pipe.
        /// </summary>
        private volatile bool shutDown = false;
        /// <summary>
        /// One semaphore per pipe name, each with a count of 0 or 1. getWriteLock creates them
        /// lazily and they are never removed.
        /// </summary>
        private readonly Dictionary<string, Semaphore> writeLocks = new Dictionary<string, Semaphore>();
        /// <summary>
        /// Every reconnect thread started is kept here so stop can interrupt it. Entries are not
        /// removed when a thread ends.
        /// </summary>
        private readonly HashSet<Thread> reconnectThreads = new HashSet<Thread>();

        public AgentPipeClient(AgentPipeConnection connection)
        {
            this.connection = connection;
            this.logger = connection.AppHandler.Connect.Logger;
        }

        public void start()
        {
        }

        /// <summary>
        /// Sends one message and returns; the message itself is never queued or retried. On a
        /// failure a reconnect thread takes over the pipe, and it sends a state snapshot rather
        /// than the lost message.
        /// </summary>
        public void queueMessage(String message, String pipeName)
        {
            // Only the first 2000 characters are logged; for example, a 5000-character message
            // logs characters 0 to 1999.
            logger.Info(string.Format("Sending on pipe {0} message {1}", pipeName, message.Substring(0, Math.Min(2000, message.Length))));
            bool shouldRelease = false;
            if (shutDown)
            {
                logger.Info(string.Format("Can't send message, the client being shut down, pipe name: {0}...", pipeName));
                return;
            }
            try 
            {
                // Failing to get the semaphore within 100 ms means another send holds it, or a
                // reconnect thread still owns it after a failure. The message is then dropped.
                if (!getWriteLock(pipeName).WaitOne(100))
                {
                    logger.Info(string.Format("Can't send message, being reconnected for pipe name: {0}...", pipeName));
                    return;
                }
                shouldRelease = true;
            } catch (ThreadInterruptedException)
            {
                // After an interrupted wait, shouldRelease stays false and the send goes ahead
                // without the semaphore, so nothing is released afterwards.
                logger.Info(string.Format("Waiting for lock on pipe {0} interrupted", pipeName));
            }

            try
            {
                using (NamedPipeClientStream pipeClient =
                   new NamedPipeClientStream(".", pipeName,
                      PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    // Connect to the pipe or wait until the pipe is available.
                    pipeClient.Connect(500);
                    // The read mode is set after Connect because the pipe must be connected before
                    // its read mode can be changed.
                    pipeClient.ReadMode = PipeTransmissionMode.Message;
                    // Encoding.Unicode is UTF-16 little-endian, two bytes per character, and
                    // GetBytes adds no byte order mark.
                    byte[] bytes = Encoding.Unicode.GetBytes(message);
                    pipeClient.Write(bytes, 0, bytes.Length);
                    pipeClient.Flush();
                    // exiting the using block makes the pipe close.
                    if (shouldRelease)
                    {
                        // The semaphore is released here only on success; the catch blocks below
                        // handle it separately.
                        getWriteLock(pipeName).Release();
                    }
                }
            }
            catch (TimeoutException)
            {
                logger.Error(string.Format("Could not connect to pipe {0}", pipeName));
                // Timeout and I/O errors keep the semaphore taken and start a reconnect thread,
                // which releases it once the agent answers.
                trySendThreaded(pipeName);
            }
            catch (IOException e)
            {
                logger.Error(string.Format("Communication error on pipe {0}, message: {1}", pipeName, e.Message));
                trySendThreaded(pipeName);
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Error on pipe {0}, message: {1}", pipeName, e.Message));
                if (shouldRelease)
                {
                    // Any other error releases the semaphore and starts no reconnect thread, so
                    // the next message tries the pipe again directly.
                    getWriteLock(pipeName).Release();
                }
            }
        }

        private Semaphore getWriteLock(String pipeName)
        {
            // The dictionary lock makes lookup and creation a single step, so two threads asking
            // for a new pipe get the same semaphore.
            lock (writeLocks)
            {
                Semaphore sem = null;
                writeLocks.TryGetValue(pipeName, out sem);
                if (sem == null)
                {
                    // The initial and maximum counts are both 1, so releasing the semaphore while
                    // it is already free throws SemaphoreFullException.
                    sem = new Semaphore(1, 1);
                    writeLocks.Add(pipeName, sem);
                }
                return sem;
            }
        }

        /// <summary>
        /// Starts a new thread on every failed send, even if one is already running for the pipe.
        /// Each thread is named after the pipe plus #reconnect.
        /// </summary>
        private void trySendThreaded(String pipeName)
        {
            Thread reconnectThread = new Thread(new ParameterizedThreadStart(trySendStatus));
            reconnectThread.Name = pipeName + "#reconnect";
            reconnectThreads.Add(reconnectThread);
            reconnectThread.Start(pipeName);
        }

        /// <summary>
        /// Retry loop of one reconnect thread. arg is the pipe name passed to Start.
        /// </summary>
        private void trySendStatus(object arg)
        {
            String pipeName = arg.ToString();
            logger.Info(string.Format("Entering sendStaus for pipe name: {0}...", pipeName));
            for (; ; )
            {        
                try
                {
                    using (NamedPipeClientStream pipeClient =
                           new NamedPipeClientStream(".", pipeName,
                              PipeDirection.InOut, PipeOptions.Asynchronous))
                    {
                        // Connect to the pipe or wait until the pipe is available.
                        pipeClient.Connect(500);
                        pipeClient.ReadMode = PipeTransmissionMode.Message;
                        // The snapshot is rebuilt on each attempt, so it reflects the documents
                        // open at that moment.
                        byte[] bytes = Encoding.Unicode.GetBytes(AgentMessageBuilder.StateRestoreMessage(connection, connection.AppHandler));
                        pipeClient.Write(bytes, 0, bytes.Length);
                        pipeClient.Flush();
                        // Reads the agent's reply into the same buffer until the message is
                        // complete and then discards it. The thread blocks here until the agent
                        // answers.
                        do
                        {
                            pipeClient.Read(bytes, 0, bytes.Length);
                        } while (!pipeClient.IsMessageComplete);
                        logger.Info(string.Format("Exiting sendStaus for pipe name: {0}...connected successfully", pipeName));
                        try {
                            // The semaphore may already be free, for example when the failed send
                            // never held it or another reconnect thread released it first. The
                            // resulting SemaphoreFullException is ignored.
                            getWriteLock(pipeName).Release();
                        } catch (SemaphoreFullException)
                        {
                        }
                        return;
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt from stop ends the loop. Any other exception falls through to
                    // the five-second sleep and another attempt.
                    break;
                }
                catch (Exception) {
                }

                try
                {
                    Thread.Sleep(5000);
                } catch (ThreadInterruptedException)
                {
                    logger.Info(string.Format("Reconnect thread {0} interrupted from sleep", Thread.CurrentThread.Name));
                    break;
                }
            }
            logger.Info(string.Format("Exiting sendStaus for pipe name: {0}...not connected", pipeName));
        }

        /// <summary>
        /// Must run after the last message that should go out, because queueMessage drops
        /// everything once shutDown is set. Each thread gets up to two seconds to end, so three
        /// stuck threads can delay stop by about six seconds.
        /// </summary>
        public void stop()
        {
            logger.Info(string.Format("Stopping AgentPipeClient..."));
            shutDown = true;
            if (reconnectThreads.Count > 0)
            {
                foreach (Thread t in reconnectThreads)
                {
                    t.Interrupt();
                }
                logger.Info(string.Format("Waiting for reconnect threads to finish..."));
                foreach (Thread t in reconnectThreads)
                {
                    if (!t.Join(2000))
                    {
                        logger.Warn(string.Format("Reconnect thread {0} failed to stop", t.Name));
                    }
                }
            }
            logger.Info(string.Format("AgentPipeClient stopped successfully"));
        }
    }
}
