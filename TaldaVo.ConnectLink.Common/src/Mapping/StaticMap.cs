/*
 * Turns a free-text address or a "lat,lon" pair into a plus-joined location string, geocodes it
 * through the maps web service, and exposes a static map image and a site link as bindable
 * properties. Setting Location first normalizes the text. SetLocationStrings then rebuilds the
 * geocode and link URLs, and when ShowMap is on, GenerateMapImage runs. GenerateMapImage calls
 * SetMapData to fetch and parse the geocode XML before it builds the image URL. _mapDataSet and
 * _lastLocation let SetMapData skip a repeat fetch for an unchanged location. ToString and Parse
 * round-trip the location and display settings as five text lines.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.Mapping
{
    public class StaticMap : INotifyPropertyChanged
    {
        private const string MapsApiUrl = "https://maps.googleapis.com/maps/api/";
        private const string MapsUrl = "http://maps.google.com/";
        private const string MapsKey = "YOUR_MAPS_API_KEY";
        /// <summary>
        /// These bounds clamp MapWidth, MapHeight, GenerateMap and ZoomLevel, and the clamped width
        /// and height go straight into the image URL.
        /// </summary>
        private const int MaxSize = 640;
        private const int MinSize = 50;
        private const int MaxZoom = 21;
        private const int MinZoom = 0;

        /// <summary>
        /// Kept in URL form, with "+" for spaces. It starts empty rather than null, so the
        /// IsNullOrEmpty checks treat a new instance as having no location.
        /// </summary>
        private string _location = string.Empty;        
        private string _linkUrl;
        private string _documentUrl;
        private string _formattedAddress;
        private string _precision;
        /// <summary>
        /// The location whose geocode data was last loaded. SetMapData treats its data as current
        /// only when this equals _location and _mapDataSet is true.
        /// </summary>
        private string _lastLocation = string.Empty;
        private double _lat;
        private double _long;
        /// <summary>
        /// Set by a successful SetMapData and cleared whenever Location changes, which forces the
        /// next GenerateMapImage to geocode again.
        /// </summary>
        private bool _mapDataSet;
        private bool _showMap;
        private bool _showDetails;
        private bool _mapFound;
        private int _zoomLevel = 16;
        private int _mapWidth = 500;
        private int _mapHeight = 400;
        private MapType _type;

        /// <summary>
        /// The image is kept out of both binary and XML serialization and is rebuilt on demand from
        /// the location. Held as object so that the class loads where WPF imaging is absent.
        /// </summary>
        [NonSerialized]
        private object _mapImage;

        public string Location
        {
            get { return _location; }
            set
            {
                // Normalizing before the comparison makes inputs that differ only in spacing or
                // trailing punctuation count as the same location, so they return without a
                // refetch.
                var newValue = ParseLocationString(value);
                if (newValue == _location)
                    return;
                _location = newValue;
                SetLocationStrings();
                // Cleared before any image is generated so that SetMapData cannot reuse data
                // loaded for the previous location.
                _mapDataSet = false;
                if (_showMap)
                {
                    MapImage = GenerateMapImage();
                }
                // Recorded only after the image attempt, so the cache check in SetMapData compares
                // against the location just loaded.
                _lastLocation = _location;
                OnPropertyChanged("Location");
                // LinkUrl is derived from the location by SetLocationStrings, so its bindings are
                // told to refresh too.
                OnPropertyChanged("LinkUrl");
            }
        }

        public string LinkUrl
        {
            get
            {
                // _linkUrl stays empty only until SetLocationStrings first runs, for example on an
                // instance from the parameterless constructor. Until then the site root is
                // returned.
                if (!string.IsNullOrEmpty(_linkUrl))
                {
                    return _linkUrl;
                }
                return MapsUrl;
            }            
        }

        public string FormattedAddress
        {
            get { return _formattedAddress; }
            set { _formattedAddress = value; OnPropertyChanged("FormattedAddress"); }
        }

        public string Precision
        {
            get { return _precision; }
            set { _precision = value; OnPropertyChanged("Precision"); }
        }

        public int MapWidth
        {
            get { return _mapWidth; }
            // Out-of-range values are pinned to 50..640, so 1000 becomes 640 and 10 becomes 50.
            // The image is not rebuilt here; only GenerateMap and the Location, Type and ShowMap
            // paths fetch a new one.
            set
            {
                // Set acceptable image sizes
                if (value < MinSize)
                {
                    value = MinSize;
                }
                if (value > MaxSize)
                {
                    value = MaxSize;
                }

                _mapWidth = value;
                OnPropertyChanged("MapWidth");
            }
        }

        public int MapHeight
        {
            // Clamped exactly like MapWidth, and likewise does not regenerate the image.
            get { return _mapHeight; }
            set
            {
                // Set acceptable image sizes
                if (value < MinSize)
                {
                    value = MinSize;
                }
                if (value > MaxSize)
                {
                    value = MaxSize;
                }

                _mapHeight = value;
                OnPropertyChanged("MapHeight");
            }
        }

        public int ZoomLevel
        {
            get { return _zoomLevel; }
            // Zoom is pinned to 0..21, so 25 becomes 21 and -3 becomes 0. Like the size setters,
            // this does not regenerate the image.
            set
            {
                // Set acceptable zoom levels
                if (value > MaxZoom)
                {
                    value = MaxZoom;
                }
                if (value < MinZoom)
                {
                    value = MinZoom;
                }

                _zoomLevel = value;
                OnPropertyChanged("ZoomLevel");
            }
        }

        public double Latitude
        {
            get { return _lat; }
            set { _lat = value; OnPropertyChanged("Latitude"); }
        }

        public double Longitude
        {
            get { return _long; }
            set { _long = value; OnPropertyChanged("Longitude"); }
        }

        public MapType Type
        {
            get { return _type; }
            set
            {
                // Setting the same type returns before any fetch. A real change builds a new image
                // whether or not ShowMap is on.
                if (value == _type)
                    return;
                _type = value;
                MapImage = GenerateMapImage();
                OnPropertyChanged("Type");
            }
        }

        [XmlIgnore]
        public BitmapImage MapImage
        {
            get
            {
                // Ensures Map gets generated when MapImage is needed from XAML
                // And original map image was null because the object was created via XML Deserialization
                if (_showMap && _mapImage == null && !string.IsNullOrEmpty(_location))
                {
                    _mapImage = GenerateMapImage();
                    // On failure GenerateMapImage has already set MapFound to false. The field
                    // behind ShowMap is then cleared without raising a ShowMap change.
                    if (_mapImage == null)
                    {
                        _showMap = false; // turn map off since no map was found
                    }
                }

                // _mapImage is only assigned by this getter, the setter and GenerateMapImage, all
                // of which supply a BitmapImage or null.
                return (BitmapImage)_mapImage;
            }
            set
            {
                _mapImage = value;
                OnPropertyChanged("MapImage");
            }
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set { _showDetails = value; OnPropertyChanged("ShowDetails"); }
        }

        public bool ShowMap
        {
            get { return _showMap; }
            set
            {
                // Turning the map on fetches an image only while no geocode data is loaded for the
                // current location. Otherwise the existing image stays, and the getter rebuilds it
                // lazily if it is null.
                if (value && !_mapDataSet && !string.IsNullOrEmpty(_location))
                {
                    MapImage = GenerateMapImage();
                }
                _showMap = value;
                OnPropertyChanged("ShowMap");
            }
        }

        [XmlIgnore]
        public bool MapFound
        {
            get { return _mapFound; }
            // Only GenerateMapImage sets this: true once geocoding succeeds, false when it fails.
            private set { _mapFound = value; OnPropertyChanged("MapFound"); }
        }
        

        /// <summary>
        /// The location stays empty, so SetMapData returns false and no map is produced until
        /// Location is set.
        /// </summary>
        public StaticMap()
        { }

        /// <summary>
        /// Unlike the Location setter, this skips ParseLocationString. It drops commas instead of
        /// turning them into spaces, does not collapse spaces or trim trailing punctuation, and
        /// neither raises events nor fetches data. For example, "1 Main St,Town" becomes
        /// "1+Main+StTown" here but "1+Main+St+Town" through the setter.
        /// </summary>
        public StaticMap(string location)
        {
            // Return empty map if invalid address was submitted
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            // Remove any commas, except between the coordinates of a lat,lon pair
            if (!CheckLatLon(location))
                location = location.Replace(",", "");
            // Strip out line breaks, replace spaces with +            
            location = location.Replace("\r\n", "");
            location = location.Replace(" ", "+");

            _location = location;
            SetLocationStrings();
        }

        /// <summary>
        /// Clamps both sizes to 50..640 like the MapWidth and MapHeight setters, but writes the
        /// fields directly, so no size change is raised. A new image is fetched only when ShowMap
        /// is on.
        /// </summary>
        public void GenerateMap(int width, int height)
        {
            // Set acceptable image sizes
            if (width < MinSize)
            {
                width = MinSize;
            }
            if (width > MaxSize)
            {
                width = MaxSize;
            }
            if (height < MinSize)
            {
                height = MinSize;
            }
            if (height > MaxSize)
            {
                height = MaxSize;
            }           

            _mapWidth = width;
            _mapHeight = height;   
                         
            if (_showMap)
            {
                MapImage = GenerateMapImage();
            }
        }

        /// <summary>
        /// Example: "1  Main St, Town." collapses to "1 Main St, Town." and trims to "1 Main St,
        /// Town". It fails CheckLatLon because "1 Main St" is not a number, so the comma becomes a
        /// space, spaces collapse again, and the result is "1+Main+St+Town". Null or empty input
        /// comes back unchanged.
        /// </summary>
        private string ParseLocationString(string location)
        {
            // Handle any empty or null strings
            if (string.IsNullOrEmpty(location))
            {
                return location;
            }

            // Strip out extra characters, trim extra spaces, replace spaces with +
            location = System.Text.RegularExpressions.Regex.Replace(location, " {2,}", " ");
            location = location.TrimEnd(',', '.', ' ');
            // Line breaks become "+" here, whereas the constructor removes them.
            location = location.Replace("\r\n", "+");

            // First check if we have an address such as (lat, lon) as the MapLocation
            if (CheckLatLon(location))
            {
                // A pair such as "40.7, -74.0" keeps its comma and loses its spaces, becoming
                // "40.7,-74.0".
                location = location.Replace(" ", "");
            }
            else
            {
                // Replace the , with spaces 
                location = location.Replace(",", " ");
                location = System.Text.RegularExpressions.Regex.Replace(location, " {2,}", " ");
                location = location.Replace(" ", "+");
            }

            return location;
        }

        /// <summary>
        /// True only when splitting on commas, with empty pieces dropped, leaves exactly two pieces
        /// that each parse as a double in the current culture. So "40.7,-74.0" and ",40.7,,-74.0,"
        /// pass, while "1 Main St,Town" and "1,2,3" do not.
        /// </summary>
        private bool CheckLatLon(string checkString)
        {
            
            var parts = checkString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count == 2)
            {
                double d;

                var bResult = double.TryParse(parts[0], out d);
                if (bResult)
                {
                    bResult = double.TryParse(parts[1], out d);
                    if (bResult)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// _location has to be in URL form already; only "&amp;" and "#" are escaped here.
        /// </summary>
        private void SetLocationStrings()
        {
            // Escaping "&" and "#" keeps them from ending the address parameter or starting a URL
            // fragment. A null location yields an empty address.
            var location = (_location ?? string.Empty).Replace("&", "%26").Replace("#", "%23");

            // Geocoding request for the location
            _documentUrl = string.Format("{0}geocode/xml?key={1}&address={2}&sensor=false", MapsApiUrl, MapsKey, location);

            // Link to the location on the maps site
            _linkUrl = string.Format("{0}maps?q={1}", MapsUrl, location);
        }

        /// <summary>
        /// Fetches the geocode XML synchronously from _documentUrl and copies the first result's
        /// address, coordinates and precision into the bindable properties. It returns true when
        /// data is already loaded for this location, when the status is OK or absent, or when there
        /// is no result. It returns false for a missing location, a non-OK status or any exception,
        /// such as a network error, a DTD, two status elements or an unparseable number.
        /// _mapDataSet is set only on success.
        /// </summary>
        private bool SetMapData()
        {
            // Check for empty data, for example when using new StaticMap()
            if (string.IsNullOrEmpty(_documentUrl) || string.IsNullOrEmpty(_location))
                return false;

            // Return if the current data is already what has been set
            if (_lastLocation == _location && _mapDataSet)
                return true;

            try
            {
                XDocument mapDoc;
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
                using (var reader = XmlReader.Create(_documentUrl, settings))
                {
                    mapDoc = XDocument.Load(reader);
                }
                XElement status = mapDoc.Descendants("status").SingleOrDefault();
                if (status != null && status.Value != "OK")
                {
                    return false;
                }

                XElement mapElement = mapDoc.Descendants("result").FirstOrDefault();
                if (mapElement != null)
                {
                    XElement element = mapElement.Descendants("formatted_address").FirstOrDefault();
                    if (element != null)
                        FormattedAddress = element.Value;
                    element = mapElement.Descendants("lat").FirstOrDefault();
                    if (element != null)
                        Latitude = Convert.ToDouble(element.Value, CultureInfo.InvariantCulture);
                    element = mapElement.Descendants("lng").FirstOrDefault();
                    if (element != null)
                        Longitude = Convert.ToDouble(element.Value, CultureInfo.InvariantCulture);
                    element = mapElement.Descendants("location_type").FirstOrDefault();
                    // "Precise" only when location_type is rooftop in any letter case. A missing
                    // element or any other type gives "Approximate".
                    Precision = element != null && element.Value.ToLower() == "rooftop" ? "Precise" : "Approximate";
                }

                // Marked loaded even when no result element was present, so later calls return
                // true without refetching while _lastLocation matches _location.
                _mapDataSet = true;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Geocodes first and returns null with MapFound false if that fails, so no image URL is
        /// built for an unresolved location. The marker uses the stored location text, not the
        /// parsed Latitude and Longitude.
        /// </summary>
        private BitmapImage GenerateMapImage()
        {
            if (!SetMapData())
            {
                MapFound = false;
                return null;
            }
            // Convert maptype to proper string
            string mapTypeString;
            switch (_type)
            {
                case MapType.Terrain:
                    mapTypeString = "terrain";
                    break;
                case MapType.Satellite:
                    mapTypeString = "satellite";
                    break;
                case MapType.Hybrid:
                    mapTypeString = "hybrid";
                    break;
                // Any MapType value not listed above is sent as "roadmap".
                default:
                    mapTypeString = "roadmap";
                    break;
            }
            MapFound = true;            
            // %7C is a URL-encoded "|" joining the marker size, color and location. For example,
            // 500x400 at zoom 16 with Hybrid gives size=500x400, zoom=16 and maptype=hybrid.
            string mapString = string.Format("{0}staticmap?size={1}x{2}&markers=size:mid%7Ccolor:red%7C{3}&zoom={4}&maptype={5}&sensor=false&key={6}",                
                MapsApiUrl, _mapWidth, _mapHeight, _location.Replace("&", "%26").Replace("#", "%23"), _zoomLevel, mapTypeString, MapsKey);
            return new BitmapImage(new Uri(mapString));          
        }

        /// <summary>
        /// Writes five lines: location, ShowMap, ShowDetails, zoom level and map type. Parse reads
        /// them back in exactly this order, so the two must change together. Size and geocode
        /// results are not included.
        /// </summary>
        public override string ToString()
        {
            var writer = new StringWriter();
            writer.WriteLine(_location);
            writer.WriteLine(_showMap);
            writer.WriteLine(_showDetails);
            writer.WriteLine(_zoomLevel);
            writer.WriteLine(_type);
            return writer.ToString();
        }

        /// <summary>
        /// Rebuilds a map from ToString's text. For example, the lines "40.7,-74.0", "True",
        /// "False", "16", "Satellite" give that location with the map shown, details hidden, zoom
        /// 16 and satellite type. The flags and zoom go straight into fields, so no events fire,
        /// nothing is fetched and the zoom is not clamped. A missing line reads as null, which
        /// Convert turns into false or 0.
        /// </summary>
        public static object Parse(string value)
        {
            using (var reader = new StringReader(value))
            {
                var map = new StaticMap(reader.ReadLine())
                {
                    _showMap = Convert.ToBoolean(reader.ReadLine()),
                    _showDetails = Convert.ToBoolean(reader.ReadLine()),
                    _zoomLevel = Convert.ToInt32(reader.ReadLine())                    
                };
                var typeString = reader.ReadLine();
                // Enum.IsDefined with a string accepts only an exact, case-sensitive member name,
                // not a number. Otherwise the type stays at its default.
                if (!string.IsNullOrEmpty(typeString) && Enum.IsDefined(typeof(MapType), typeString))
                {
                    map._type = (MapType)Enum.Parse(typeof(MapType), typeString);
                }
                return map;
            }
        }
        
        /// <summary>
        /// Keeps event subscribers out of binary serialization of the map.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
