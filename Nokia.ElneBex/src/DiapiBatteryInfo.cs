/*
 * Wraps a battery reading for event handlers. The static Create factory converts the raw ints,
 * widening the level to double and casting the powered status to the PoweredStatus enum. The
 * protected constructor and setters keep instances read-only to outside code.
 */
namespace Nokia.ElneBex {
    public class DIAPIBatteryInfo {
        private double batteryLevel;
        private PoweredStatus poweredStatus;

        protected DIAPIBatteryInfo() { }

        public double Level { get => batteryLevel; protected set => batteryLevel = value; }

        public PoweredStatus PoweredStatus {
            get { return poweredStatus; }
            protected set { poweredStatus = value; }
        }

        internal static DIAPIBatteryInfo Create(int batteryLevel, int poweredStatus) {
            return new DIAPIBatteryInfo {
                Level = batteryLevel,
                PoweredStatus = (PoweredStatus)poweredStatus
            };
        }
    }

    public class DIAPIBatteryInfoEventArgs : System.EventArgs {
        private readonly DIAPIBatteryInfo batteryInfo;

        public DIAPIBatteryInfoEventArgs(int batteryLevel, int poweredStatus) {
            batteryInfo = DIAPIBatteryInfo.Create(batteryLevel, poweredStatus);
        }

        public DIAPIBatteryInfo Info => batteryInfo;
    }
}
