/*
 * Describes one device command: its action kind, command string, send order, description and
 * whether success is announced. After a send, Response holds the device's reply. ResponseCode
 * reads that reply as a number, and ResponseText pairs the number with a message from a static
 * table of known codes. GetCommand hands out fresh copies of entries from the factory's shared
 * command list, so each send carries its own reply fields.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Loft.Tools.General;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MusicCastScheduler.Models
{
    public class MCSendCommand
    {
        /// <summary>
        /// Optional async hooks that take the communication service. XmlIgnore keeps XmlSerializer
        /// away from these delegate fields, which it cannot serialize.
        /// </summary>
        [XmlIgnore]
        public Func<RobustDeviceCommunicationService, Task<bool>> BeforeSend;
        [XmlIgnore]
        public Func<RobustDeviceCommunicationService, MCCommandCheckResult, Task> AfterSend;

        /// <summary>
        /// Built lazily by ErrorCodes on first read and shared by all instances.
        /// </summary>
        private static ThreadSafeDictionaryWithLock<int, string> _errorCodes;

        #region Public properties

        public int SendOrder { get; private set; }
        public MCActionKind Kind { get; private set; }
        public string Cmd { get; set; }

        public string Description { get; private set; }
        /// <summary>
        /// Response and DateTime can only be set from inside this assembly, not by outside callers.
        /// </summary>
        public string Response { get; internal set; }
        public DateTime DateTime { get; internal set; }
        public bool NotifyUserUponSuccess { get; set; }

        // May be required by client communication implementations that do special stuff
        [XmlIgnore]
        public WeeklyActionPattern Pattern { get; set; }

        #endregion

        #region Constructors

        public MCSendCommand(int sendOrder, MCActionKind kind, string cmd, bool notifyUserUponSuccess, string description = null)
        {
            this.SendOrder = sendOrder;
            this.Kind = kind;
            this.Cmd = cmd;
            this.NotifyUserUponSuccess = notifyUserUponSuccess;
            Description = description;
        }

        /// <summary>
        /// Copies only the constructor values. Response, DateTime, Pattern and the
        /// BeforeSend/AfterSend hooks start unset on the copy.
        /// </summary>
        public virtual MCSendCommand Clone()
        {
            return new MCSendCommand(this.SendOrder, this.Kind, this.Cmd, this.NotifyUserUponSuccess,this.Description);
        }

        #endregion

        /// <summary>
        /// Expects a reply shaped like {"response_code":3}. Stripping the prefix and the closing
        /// brace leaves "3", which parses to 3. An empty reply, or one carrying any other field,
        /// fails to parse and gives -1.
        /// </summary>
        public int ResponseCode
        {
            get
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(Response))
                        return -1;

                    var parsable = Response
                        .Replace("{\"response_code\":", string.Empty)
                        .Replace("}", string.Empty);

                    return int.Parse(parsable);
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// A reply that is not a plain code is returned unchanged. Otherwise the code and its
        /// message are joined, so 4 gives "4-Invalid Parameter(...)" and an unlisted code such as 7
        /// gives "7-?".
        /// </summary>
        public string ResponseText
        {
            get
            {
                var code = this.ResponseCode;
                if (code == -1)
                {
                    return Response;
                }
                else
                {
                    return code + "-" + (ErrorCodes.ContainsKey(code) ? ErrorCodes[code] : "?");
                }
            }
        }

        public static ThreadSafeDictionaryWithLock<int, string> ErrorCodes
        {
            get
            {
                // The first reader builds the table of known reply codes, and later reads reuse
                // it.
                if (_errorCodes == null)
                {
                    _errorCodes = new ThreadSafeDictionaryWithLock<int, string>()
                {
                    { 0, "Successful request"},
        {1,"Initializing"},
        {2,"Internal Error"},
        {3,"Invalid Request (Method did not exist or wasn’t appropriate etc.)"},
        {4,"Invalid Parameter(Out of range, invalid characters etc.)"},
        {5,"Guarded(Unable to setup in current status etc.)"},
        {6,"Time Out"},
        {99,"Firmware Updating"},
        {100,"Streaming Service - Access Error"},
        {101,"Streaming Service - Other Errors"},
        {102,"Streaming Service - Wrong User Name"},
        {103,"Streaming Service - Wrong Password"},
        {104,"Streaming Service - Account Expired"},
        {105,"Streaming Service - Account Disconnected / Gone Off / Shut Down"},
        {106,"Streaming Service - Account Number Reached to the Limit"},
        {107,"Streaming Service - Server Maintenance"},
        {108,"Streaming Service - Invalid Account"},
        {109,"Streaming Service - License Error"},
        {110,"Streaming Service - Read Only Mode"},
        {111,"Streaming Service - Max Stations"},
        {112,"Streaming Service - Access Denied"},
        {113,"Streaming Service - There is a need to specify the additional destination Playlist"},
        {114,"Streaming Service - There is a need to create a new Playlist"},
        {115,"Streaming Service - Simultaneous logins has reached the upper limit"},
        {200,"Linking in progress"},
        {201,"Unlinking in progress"}
                    };
                }
                return _errorCodes;
            }
        }

        /// <summary>
        /// Returns null for None and IfNotAlreadyPoweredOn, since neither maps to a command.
        /// Other kinds are cloned so callers can set Response without changing the shared command
        /// list.
        /// </summary>
        internal static MCSendCommand GetCommand(MCActionKind a)
        {
            if (a == MCActionKind.None || a == MCActionKind.IfNotAlreadyPoweredOn)
            {
                return null;
            }

            // Matches the first template in the factory list with this kind, so later templates of
            // the same kind are never picked.
            return MCSendCommandFactory.CommandList
                .FirstOrDefault(c => c.Kind == a)
                .Clone();
        }
    }
}
