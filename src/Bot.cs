/*
 * Holds one bot's agent port, optional worker port, user and fleet, and validates them for data
 * binding. The binding engine calls the indexer with a property name and shows any non-empty
 * string as that field's error. Port and username rules also ask ValidateUtility whether the value
 * is unique or exists among the bots.
 */
using System.ComponentModel;

namespace RPA.ManagedBA
{
    public class Bot : IDataErrorInfo
    {
        public const int AGENT_START_PORT = 10000;
        public const int WORKER_START_PORT = 15201;
        public const int MAX_BOT_COUNT = 99;
        public const string DEFAULT_FLEET = "shared";

        public int AgentPort { get; set; }
        public int? WorkerPort { get; set; }
        public string Username { get; set; }
        public string Fleet { get; set; }

        /// <summary>
        /// Always empty, so only per-property errors are reported and the object as a whole is
        /// never flagged.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        public string this[string columnName]
        {
            get
            {
                var errorMsg = string.Empty;

                // Any property name not listed here gets an empty string, meaning valid.
                switch (columnName)
                {
                    case "AgentPort":
                        // Ports 1024 through 65535 pass the range check; for example, 1023 and
                        // 65536 are both rejected. The uniqueness check runs only after the range
                        // check passes.
                        if (AgentPort <= 1023 || AgentPort > 65535)
                        {
                            errorMsg = "Incorrect port number";
                        }
                        else if (!ValidateUtility.IsBotPortIsUnique(AgentPort))
                        {
                            errorMsg = "Agent port should be unique";
                        }

                        break;
                    case "WorkerPort":
                        // When WorkerPort is null, both lifted comparisons are false and the null
                        // guard skips the uniqueness check, so an unset worker port counts as
                        // valid.
                        if (WorkerPort <= 1023 || WorkerPort > 65535)
                        {
                            errorMsg = "Incorrect port number";
                        }
                        else if (WorkerPort != null && !ValidateUtility.IsBotPortIsUnique((int)WorkerPort))
                        {
                            errorMsg = "Worker port should be unique";
                        }
                        break;
                    case "Username":
                        // The checks run in order: empty, then existence, then uniqueness. Only
                        // the first failing message is returned.
                        if (string.IsNullOrEmpty(Username))
                        {
                            errorMsg = "Specify username";
                        }
                        else if (!ValidateUtility.IsBotUsernameIsExists(Username))
                        {
                            errorMsg = "Username should exist";
                        }
                        else if (!ValidateUtility.IsBotUsernameIsUnique(Username))
                        {
                            errorMsg = "Username should be unique";
                        }

                        break;
                    case "Fleet":
                        // Only an exact empty string is flagged; a null Fleet passes.
                        if (Fleet == string.Empty)
                        {
                            errorMsg = "Specify fleet name";
                        }
                        break;
                }

                return errorMsg;
            }
        }
    }
}
