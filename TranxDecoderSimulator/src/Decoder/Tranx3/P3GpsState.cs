/*
 * Immutable GPS snapshot holding connection and synchronisation flags, a latitude and longitude,
 * and a satellite count. All values are fixed at construction and exposed through read-only
 * properties; the decoder builds a new one each time its GPS synchronisation setting changes.
 */
namespace TranxDecoderSimulator.Decoder.Tranx3 {
    public struct P3GpsState {
        private readonly bool _connected;
        private readonly bool _synchronised;
        private readonly float _latitude;
        private readonly float _longitude;
        private readonly byte _numberOfSatellites;

        public P3GpsState(bool connected, bool synchronised, float latitude, float longitude,
            byte numberOfSatellites) {
            _connected = connected;
            _synchronised = synchronised;
            _latitude = latitude;
            _longitude = longitude;
            _numberOfSatellites = numberOfSatellites;
        }

        public bool Connected => _connected;

        public bool Synchronised => _synchronised;

        public float Latitude => _latitude;

        public float Longitude => _longitude;

        public byte NumberOfSatellites => _numberOfSatellites;
    }
}
