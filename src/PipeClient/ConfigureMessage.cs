/*
 * Incoming configuration message. The constructor reads logFolder, version, internalErrorMessage
 * and any number of logConfig entries from the XML. handleMessage copies the three values into the
 * add-in's Configuration and applies each logger level to log4net. If a simple element is repeated
 * the last one wins, and a missing one leaves its property null, which handleMessage still writes
 * over the previous setting.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using log4net.Layout;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace GarlaRen.PipeClient
{
    public class ConfigureMessage : AgentMessage
    {
        public string LogFolder { get; private set; }
        public string Version { get; private set; }
        public string InternalErrorMessage { get; private set; }

        /// <summary>
        /// LogConfig does not override equality, so every accepted entry is kept, including several
        /// for the same logger. They are applied in the set's enumeration order.
        /// </summary>
        private HashSet<LogConfig>  configs = new HashSet<LogConfig>();

        private class LogConfig   
        {
            public Level LogLevel { get; private set; }
            public string LoggerName { get; private set; }
            public LogConfig(string name, Level level)
            {
                this.LogLevel = level;
                this.LoggerName = name;
            }
        }

        public ConfigureMessage(OfficeApplicationType type, XmlNode xml)
            : base(type)
        {
            foreach (XmlNode node in xml.ChildNodes)
            {
                if ("logFolder".Equals(node.Name))
                {
                    LogFolder = node.InnerText;
                }
                if ("version".Equals(node.Name))
                {
                    Version = node.InnerText;
                }
                        
                if ("internalErrorMessage".Equals(node.Name))
                {
                    InternalErrorMessage = node.InnerText;
                }
                if ("logConfig".Equals(node.Name))
                {
                    string loggerName = null;
                    Level logLevel = null;
                    bool correctSetting = false;
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        if ("logLevel".Equals(n.Name))
                        {
                            try
                            {
                                // A name the level map does not hold gives null and leaves the
                                // entry rejected. If the lookup throws, the level becomes Info,
                                // but correctSetting keeps whatever value it had before.
                                logLevel = LogManager.GetRepository().LevelMap[n.InnerText];
                                correctSetting = logLevel != null;
                            } catch (Exception)
                            {
                                logLevel = Level.Info;
                            }
                        }
                        if ("logName".Equals(n.Name))
                        {
                            loggerName = n.InnerText;
                        }
                    }
                    // An entry without logName keeps a null name, which handleMessage applies to
                    // the root logger.
                    if (correctSetting)
                    {
                        configs.Add(new LogConfig(loggerName, logLevel));
                    }
                }
            }
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            pipeServer.AgentConnection.AppHandler.Connect.Configuration.LogFolder = LogFolder;
            pipeServer.AgentConnection.AppHandler.Connect.Configuration.Version = Version;
            pipeServer.AgentConnection.AppHandler.Connect.Configuration.InternalErrorMessage = InternalErrorMessage;
            foreach (LogConfig c in configs)
            {
                Logger logger;
                // An empty or missing name selects the hierarchy's root logger; any other name
                // gets or creates that named logger.
                if (string.IsNullOrEmpty(c.LoggerName))
                {
                    logger = ((Hierarchy)LogManager.GetRepository()).Root;
                } else
                {
                    logger = (Logger) LogManager.GetLogger(c.LoggerName).Logger;
                }
                logger.Level = c.LogLevel;
            }
        }

        /// <summary>
        /// Always valid, even when the message contains no elements at all.
        /// </summary>
        protected override bool isValid()
        {
            return true;
        }
    }
}
