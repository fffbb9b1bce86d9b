namespace SolbeTec
{
    using System;
    using System.Collections.Generic;
    using MQTTnet;

    /// <summary>
    /// The devices that reach the IDE through the device message broker (feature "mqtt"): what they are, and the
    /// client the IDE talks to the broker with. No broker is set up here: the list stays empty, the client unconnected.
    /// </summary>
    public partial class IDE
    {
        [Flags]
        public enum MqttClientCapabilities
        {
            None = 0,
            StopGame = 1 << 0,
        }

        /// <summary>A device that announced itself on the broker.</summary>
        public class MqttClientDevice
        {
            public string ID { get; set; }
            public string Name { get; set; }
            public string Topic { get; set; }
            public MqttClientCapabilities CapabilitiesCaps { get; set; }
            /// <summary>Whether a run starts the game on it.</summary>
            public bool RunFlag { get; set; }
            /// <summary>Whether its output is shown.</summary>
            public bool OutputFlag { get; set; }

            public void EnableLogging(bool _enable)
            {
                OutputFlag = _enable;
            }
        }

        public static List<MqttClientDevice> MqttDevices { get; } = new List<MqttClientDevice>();

        /// <summary>The games started on devices (their address, the device), for a later stop.</summary>
        public static Stack<KeyValuePair<string, MqttClientDevice>> MqttStarts { get; } = new Stack<KeyValuePair<string, MqttClientDevice>>();

        public static IMqttClient MqttClient { get; } = new MqttClientFactory().CreateMqttClient();

        /// <summary>What the build tool is given to reach the broker.</summary>
        public static string MqttConnectString { get; set; } = string.Empty;

        /// <summary>The picture a device scans to join (none without a broker).</summary>
        public static string MqttQRPNGfilename { get; set; } = string.Empty;
    }
}
