/*
 * Reads a line-based log file, turns each line of comma-separated, '$'-delimited sentences into a
 * DataPoint, collects the accepted points in a MapData, and can write them out as a script
 * assignment holding JSON. The constructor runs Parse, Parse hands each line to ProcessLine, and
 * ProcessLine sends each sentence through ProcessGroup to a group handler that fills the shared
 * DataPoint. A handler returning false stops the line and drops its point. All parsing writes into
 * the shared mMapData and mSequenceNumber. ParseToLocalJson works only after Parse has succeeded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;


namespace TaldaVo.ConnectLink.Common.Data
{
    public class MapDataFile
    {
        /// <summary>
        /// A sentence whose first field equals this ends the current line at once, and that line's
        /// point is not added.
        /// </summary>
        private const string ENDOFFILETAG = "EOF";
        /// <summary>
        /// Sentences with this tag carry their group name in the second comma field, e.g.
        /// "SEEKT,LCD,..." goes to the LCD group.
        /// </summary>
        private const string SEEKTAG = "SEEKT";
        private const string GROUPTAG = "GP";
        /// <summary>
        /// Number of characters taken after "GP" as the group name, so "GPGGA" gives "GGA" and
        /// "GPGSV" gives "GSV".
        /// </summary>
        private const int GROUPTAGLENGTH = 3;
        /// <summary>
        /// Largest number of satellite blocks one GSV sentence can hold; it is also used to work
        /// out which satellites a later message in a GSV series carries.
        /// </summary>
        private const int MAXSATSPERMESSAGE = 4;

        private string mOriginalFile;
        private string mOutputFile;
        /// <summary>
        /// Counts every non-empty line, including lines whose point is later dropped, so the
        /// Sequence values of the stored points can have gaps.
        /// </summary>
        private int mSequenceNumber;
        private MapData mMapData;
        /// <summary>
        /// Set by Parse; ParseToLocalJson refuses to write unless it is true.
        /// </summary>
        private bool mSuccessfullyParsed;

        public string OriginalFile
        {
            get
            {
                return mOriginalFile;
            }
        }

        public string OutputFile
        {
            get
            {
                return mOutputFile;
            }
        }

        public MapData MapData
        {
            get
            {
                return mMapData;
            }
        }

        /// <summary>
        /// MapData is created, and the file parsed, only when the path is non-empty and the file
        /// exists; otherwise MapData stays null and ParseToLocalJson returns false.
        /// </summary>
        public MapDataFile(string fileName)
        {
            mOriginalFile = fileName;
            if (!string.IsNullOrEmpty(mOriginalFile) && File.Exists(mOriginalFile))
            {
                mMapData = new MapData();
                Parse();
            }
        }

        /// <summary>
        /// Returns false without touching state when the file is missing; otherwise any exception
        /// thrown while reading or handling a line, such as a ParseExact mismatch in a time
        /// sentence, is caught and reported as a failed parse of the whole file.
        /// </summary>
        public bool Parse()
        {
            if (string.IsNullOrEmpty(mOriginalFile) || !File.Exists(mOriginalFile))
                return false;

            try
            {
                // The FileStream is not in its own using block; disposing the StreamReader closes
                // it along with the reader.
                var stream = new FileStream(mOriginalFile, FileMode.Open);
                using (var reader = new StreamReader(stream))
                {
                    // Peek returns -1 at end of stream, so the loop handles every line, including
                    // a final line with no line break.
                    while (reader.Peek() >= 0)
                    {
                        ProcessLine(reader.ReadLine());
                    }
                }

                mSuccessfullyParsed = true;
            }
            catch (Exception)
            {
                mSuccessfullyParsed = false;
            }
            return mSuccessfullyParsed;
        }

        /// <summary>
        /// The output is "var features = " followed by the indented JSON of the points, so the file
        /// is a script assignment rather than pure JSON. FileMode.Create replaces any existing
        /// file. Exceptions from writing are not caught here and reach the caller.
        /// </summary>
        public bool ParseToLocalJson(string outputFile)
        {
            if (!mSuccessfullyParsed || mMapData == null)
                return false;

            mOutputFile = outputFile;

            var jsonmapdata = new JsonMapData(mMapData);
            string JSONstr = string.Format("var features = {0}", JsonConvert.SerializeObject(jsonmapdata.Points, Formatting.Indented));
            using (FileStream stream = new FileStream(mOutputFile, FileMode.Create, FileAccess.ReadWrite))
            {
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(JSONstr);
                writer.Flush();
                writer.Close();
            }

            return true;
        }

        private void ProcessLine(string line)
        {
            var success = false;
            // RemoveEmptyEntries drops the empty piece before a leading '$', so "$A*1$B*2" yields
            // two sentences; a line with no text at all is skipped before a sequence number is
            // used.
            var entries = line.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
            if (entries.Length == 0)
                return;

            var dataPoint = new DataPoint();
            mSequenceNumber++;
            dataPoint.Sequence = mSequenceNumber;
            dataPoint.Name = string.Format("Point {0}", mSequenceNumber);

            foreach (var entry in entries)
            {
                // Only sentences with exactly one '*' are handled; the text after it is ignored
                // and sentences with no '*' or several are silently skipped.
                var stringArray = entry.Split('*');
                if (stringArray.Length == 2)
                {
                    var subArray = stringArray[0].Split(',');
                    if (subArray.Length == 0)
                        continue;

                    var tag = subArray[0];
                    if (tag == ENDOFFILETAG)
                        return;

                    var group = "UNKNOWN";
                    if (tag == SEEKTAG)
                    {
                        group = subArray[1];
                    }
                    else if (tag.StartsWith(GROUPTAG))
                    {
                        // The tag already starts with "GP", so posn is 0 and the three characters
                        // after it become the group; shorter tags such as "GPX" stay UNKNOWN,
                        // which ProcessGroup rejects.
                        int posn = tag.IndexOf(GROUPTAG, StringComparison.Ordinal);
                        if (posn >= 0 && tag.Length >= GROUPTAG.Length + GROUPTAGLENGTH)
                        {
                            group = tag.Substring(posn + GROUPTAG.Length, GROUPTAGLENGTH);
                        }
                    }

                    // success ends up holding the result of the last handled sentence; the first
                    // failure breaks the loop and leaves it false.
                    success = ProcessGroup(dataPoint, group, subArray);
                    if (!success)
                    {
                        break;
                    }
                }
            }

            // A line with no handled sentence leaves success false, so it adds nothing. A point
            // that passes all its handlers is still kept only if its IsValidGPS check holds.
            if (success && dataPoint.IsValidGPS)
            {
                mMapData.DataPoints.Add(dataPoint);
            }
        }

        /// <summary>
        /// Group names are compared upper-cased, so "gga" and "GGA" reach the same handler. Unknown
        /// groups return false, which drops the whole line's point.
        /// </summary>
        private bool ProcessGroup(DataPoint dataPoint, string group, string[] stringArray)
        {
            switch (group.ToUpperInvariant())
            {
                case "HEAD":
                    return ProcessHead(stringArray);
                case "HEAD2":
                    return ProcessHead2(stringArray);
                case "LCD":
                    return ProcessLCD(stringArray, dataPoint);
                case "SIG":
                    return ProcessSig(stringArray, dataPoint);
                case "INV1":
                    return ProcessInv1(stringArray, dataPoint);
                case "INV2":
                    return ProcessInv2(stringArray, dataPoint);
                case "BARO":
                    return ProcessBaro(stringArray, dataPoint);
                case "GGA":
                    return ProcessGGA(stringArray, dataPoint);
                case "GLL":
                    return ProcessGLL(stringArray, dataPoint);
                case "GSV":
                    return ProcessGSV(stringArray, dataPoint);
                case "GSA":
                    return ProcessGSA(stringArray, dataPoint);
                case "VTG":
                    return ProcessVTG(stringArray, dataPoint);
                case "ZDA":
                    return ProcessZDA(stringArray, dataPoint);
                case "DSPTS":
                case "GPSTS":
                    return ProcessTS(stringArray, dataPoint);
                default:
                    return false;
            }
        }

        private bool ProcessHead(string[] stringArray)
        {
            // CheckIndex(5) demands six fields: tag, group, time, date, product and serial.
            if (!CheckIndex(5, stringArray))
                return false;

            // The time is left-padded to six digits so that an hour below ten, e.g. "93015",
            // becomes "093015" and matches HH.
            mMapData.StartTime = DateTime.ParseExact(string.Format("{0}{1}", stringArray[2].PadLeft(6, '0'), stringArray[3]),
                                                      "HHmmssyyyyMMdd", CultureInfo.InvariantCulture);
            mMapData.Product = stringArray[4];
            mMapData.Serial = stringArray[5];

            return true;
        }

        private bool ProcessHead2(string[] stringArray)
        {
            if (!CheckIndex(4, stringArray))
                return false;

            // Field 2 is taken as whole seconds since the Unix epoch in UTC; a field that does not
            // parse gives 0 and so the epoch itself.
            var refDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var timeVal = ParseDefaultInt(stringArray[2]);
            mMapData.StartTime = refDate.AddSeconds(timeVal);
            mMapData.Product = stringArray[3];
            mMapData.Serial = stringArray[4];

            return true;
        }

        private bool ProcessLCD(string[] stringArray, DataPoint dataPoint)
        {
            // Each value is read as key then value, the field just after the key name; a missing
            // key gives an empty string and so 0.
            dataPoint.LCD.Magnitude = ParseDefaultInt(CheckKey("DSIG", stringArray));
            dataPoint.LCD.Proximity = ParseDefaultInt(CheckKey("PROX", stringArray));
            dataPoint.LCD.Fuzziness = ParseDefaultInt(CheckKey("FUZ", stringArray));
            dataPoint.LCD.DepthMM = ParseDefaultInt(CheckKey("DEP", stringArray));
            dataPoint.LCD.COA = ParseDefaultFloat(CheckKey("COA", stringArray));
            dataPoint.LCD.GPSError = ParseDefaultInt(CheckKey("GPSE", stringArray));

            // A missing LCOR key gives an empty string, which splits into a single element, so
            // ProcessLCOR fails and the LCD sentence rejects the point.
            var subArray = CheckKey("LCOR", stringArray).Split(';');
            var success = ProcessLCOR(subArray, dataPoint);
            if (!success)
                return false;

            subArray = CheckKey("FREQ", stringArray).Split(';');
            success = ProcessLFrequency(subArray, dataPoint);
            if (!success)
                return false;

            subArray = CheckKey("SYS", stringArray).Split(';');
            success = ProcessLSys(subArray, dataPoint);
            if (!success)
                return false;

            return true;
        }

        private bool ProcessLCOR(string[] stringArray, DataPoint dataPoint)
        {
            // Needs six ';'-separated values: two line end points and the sonde position, each as
            // an X and Y pair.
            if (!CheckIndex(5, stringArray))
                return false;

            dataPoint.LCD.LineX1 = ParseDefaultInt(stringArray[0]);
            dataPoint.LCD.LineY1 = ParseDefaultInt(stringArray[1]);
            dataPoint.LCD.LineX2 = ParseDefaultInt(stringArray[2]);
            dataPoint.LCD.LineY2 = ParseDefaultInt(stringArray[3]);
            dataPoint.LCD.SondeX = ParseDefaultInt(stringArray[4]);
            dataPoint.LCD.SondeY = ParseDefaultInt(stringArray[5]);

            return true;
        }

        private bool ProcessLFrequency(string[] stringArray, DataPoint dataPoint)
        {
            if (!CheckIndex(1, stringArray))
                return false;

            dataPoint.LCD.Filter = ParseDefaultInt(stringArray[0]);
            dataPoint.LCD.FilterType = ParseDefaultInt(stringArray[1]);

            return true;
        }

        private bool ProcessLSys(string[] stringArray, DataPoint dataPoint)
        {
            // Two values are required, but only the second one is stored.
            if (!CheckIndex(1, stringArray))
                return false;

            dataPoint.LCD.DisplayState = ParseDefaultInt(stringArray[1]);

            return true;
        }

        private bool ProcessSig(string[] stringArray, DataPoint dataPoint)
        {
            // CheckKey returns the field after the first exact "SIG"; when the group name itself
            // came through as "SIG" in field 1, that is field 2. Unlike LCD, this sentence never
            // fails, and missing keys just leave zeros.
            dataPoint.Signal.Frequency = ParseDefaultInt(CheckKey("SIG", stringArray));
            dataPoint.Signal.BottomMagnitude = ParseDefaultInt(CheckKey("BMAG", stringArray));
            dataPoint.Signal.BottomAzimuth = ParseDefaultFloat(CheckKey("BAZ", stringArray));
            dataPoint.Signal.BottomElevation = ParseDefaultFloat(CheckKey("BEL", stringArray));
            dataPoint.Signal.TopMagnitude = ParseDefaultInt(CheckKey("TMAG", stringArray));
            dataPoint.Signal.TopAzimuth = ParseDefaultFloat(CheckKey("TAZ", stringArray));
            dataPoint.Signal.TopElevation = ParseDefaultFloat(CheckKey("TEL", stringArray));
            dataPoint.Signal.Gradient = ParseDefaultInt(CheckKey("GRAD", stringArray));
            dataPoint.Signal.DepthCM = ParseDefaultFloat(CheckKey("DEPCM", stringArray));
            dataPoint.Signal.DepthIn = ParseDefaultFloat(CheckKey("DEPIN", stringArray));
            dataPoint.Signal.Current = ParseDefaultInt(CheckKey("CUR", stringArray));

            return true;
        }

        private bool ProcessInv1(string[] stringArray, DataPoint dataPoint)
        {
            // Twenty-one fields are required because values are read from indexes 2 through 20.
            if (!CheckIndex(20, stringArray))
                return false;

            dataPoint.InertialRaw.AccelerationX = ParseDefaultInt(stringArray[2]);
            dataPoint.InertialRaw.AccelerationY = ParseDefaultInt(stringArray[3]);
            dataPoint.InertialRaw.AccelerationZ = ParseDefaultInt(stringArray[4]);
            dataPoint.InertialRaw.GyroX = ParseDefaultInt(stringArray[5]);
            dataPoint.InertialRaw.GyroY = ParseDefaultInt(stringArray[6]);
            dataPoint.InertialRaw.GyroZ = ParseDefaultInt(stringArray[7]);
            dataPoint.InertialRaw.MagnitudeX = ParseDefaultInt(stringArray[8]);
            dataPoint.InertialRaw.MagnitudeY = ParseDefaultInt(stringArray[9]);
            dataPoint.InertialRaw.MagnitudeZ = ParseDefaultInt(stringArray[10]);
            dataPoint.InertialRaw.Temperature = ParseDefaultInt(stringArray[11]);
            dataPoint.InertialRaw.Yaw = ParseDefaultFloat(stringArray[12]);
            dataPoint.InertialRaw.Pitch = ParseDefaultFloat(stringArray[13]);
            dataPoint.InertialRaw.Roll = ParseDefaultFloat(stringArray[14]);
            dataPoint.InertialRaw.Tilt = ParseDefaultFloat(stringArray[15]);
            dataPoint.InertialRaw.Q0 = ParseDefaultFloat(stringArray[16]);
            dataPoint.InertialRaw.Q1 = ParseDefaultFloat(stringArray[17]);
            dataPoint.InertialRaw.Q2 = ParseDefaultFloat(stringArray[18]);
            dataPoint.InertialRaw.Q3 = ParseDefaultFloat(stringArray[19]);
            dataPoint.InertialRaw.Ticks = ParseDefaultInt(stringArray[20]);

            return true;
        }

        private bool ProcessInv2(string[] stringArray, DataPoint dataPoint)
        {
            // Seven fields are needed, for indexes 2 through 6.
            if (!CheckIndex(6, stringArray))
                return false;

            dataPoint.InertialProcessed.LinX = ParseDefaultFloat(stringArray[2]);
            dataPoint.InertialProcessed.LinY = ParseDefaultFloat(stringArray[3]);
            dataPoint.InertialProcessed.LinZ = ParseDefaultFloat(stringArray[4]);
            dataPoint.InertialProcessed.DT = ParseDefaultFloat(stringArray[5]);
            dataPoint.InertialProcessed.Ticks = ParseDefaultInt(stringArray[6]);

            return true;
        }

        private bool ProcessBaro(string[] stringArray, DataPoint dataPoint)
        {
            // Eight fields are needed: pressure, temperature and four coefficients at indexes 2 to
            // 7.
            if (!CheckIndex(7, stringArray))
                return false;

            dataPoint.Barometer.Pressure = ParseDefaultInt(stringArray[2]);
            dataPoint.Barometer.Temperature = ParseDefaultInt(stringArray[3]);
            dataPoint.Barometer.Coeff1 = ParseDefaultInt(stringArray[4]);
            dataPoint.Barometer.Coeff2 = ParseDefaultInt(stringArray[5]);
            dataPoint.Barometer.Coeff3 = ParseDefaultInt(stringArray[6]);
            dataPoint.Barometer.Coeff4 = ParseDefaultInt(stringArray[7]);

            return true;
        }

        private bool ProcessGGA(string[] stringArray, DataPoint dataPoint)
        {
            // Field 2 is latitude and field 4 longitude, as in an NMEA GGA sentence; the
            // hemisphere fields 3 and 5 are not read.
            if (!CheckIndex(4, stringArray))
                return false;

            dataPoint.Fix.Latitude = stringArray[2];
            dataPoint.Fix.Longitude = stringArray[4];
            // The coordinates are kept as text, but a value that is zero or does not parse fails
            // the sentence, so points without a fix are dropped.
            return ParseDefaultFloat(dataPoint.Fix.Latitude) != 0 && ParseDefaultFloat(dataPoint.Fix.Longitude) != 0;
        }

        private bool ProcessGLL(string[] stringArray, DataPoint dataPoint)
        {
            if (!CheckIndex(4, stringArray))
                return false;

            // Coordinates and hemisphere letters are stored as raw text; no numeric check is made
            // here.
            dataPoint.Reading.Latitude = stringArray[1];
            dataPoint.Reading.NorthOrSouth = stringArray[2];
            dataPoint.Reading.Longitude = stringArray[3];
            dataPoint.Reading.EastOrWest = stringArray[4];

            return true;
        }

        /// <summary>
        /// Field 2 is the message number within the GSV series and field 3 the total satellites in
        /// view; each satellite is four fields starting at index 4.
        /// </summary>
        private bool ProcessGSV(string[] stringArray, DataPoint dataPoint)
        {
            if (!CheckIndex(3, stringArray))
                return false;

            // This counts the messages before this one; a message number of 0 or non-numeric text
            // gives -1 and fails the sentence.
            var satsPerMessage = ParseDefaultInt(stringArray[2]) - 1;
            if (satsPerMessage < 0)
                return false;

            // Satellites left for this message, capped at four. Example: message 3 of a series
            // with 10 satellites gives 10 - 4*2 = 2, read from fields 4..7 and 8..11, while
            // message 1 gives 10, capped to 4. A result of zero or less adds nothing but still
            // succeeds.
            var satsInMessage = ParseDefaultInt(stringArray[3]) - (MAXSATSPERMESSAGE * satsPerMessage);
            if (satsInMessage > MAXSATSPERMESSAGE)
            {
                satsInMessage = MAXSATSPERMESSAGE;
            }

            for (int ii = 0; ii < satsInMessage; ii++)
            {
                var index = MAXSATSPERMESSAGE * ii;
                // A satellite block is added only if all four of its fields are present; a
                // truncated sentence keeps the complete blocks before it.
                if (CheckIndex(7 + index, stringArray))
                {
                    var sat = new Satellite
                                  {
                                      Prn = ParseDefaultInt(stringArray[4 + index]),
                                      Elevation = ParseDefaultInt(stringArray[5 + index]),
                                      Azimuth = ParseDefaultInt(stringArray[6 + index]),
                                      Snr = ParseDefaultInt(stringArray[7 + index])
                                  };
                    dataPoint.SatellitesInView.Add(sat);
                }
            }

            return true;
        }

        private bool ProcessGSA(string[] stringArray, DataPoint dataPoint)
        {
            // Eighteen fields are required: mode, fix type, twelve satellite IDs and the three
            // dilution values.
            if (!CheckIndex(17, stringArray))
                return false;

            dataPoint.ActiveSatellites.Mode = stringArray[1];
            dataPoint.ActiveSatellites.Fix = stringArray[2];
            dataPoint.ActiveSatellites.SV1 = ParseDefaultInt(stringArray[3]);
            dataPoint.ActiveSatellites.SV2 = ParseDefaultInt(stringArray[4]);
            dataPoint.ActiveSatellites.SV3 = ParseDefaultInt(stringArray[5]);
            dataPoint.ActiveSatellites.SV4 = ParseDefaultInt(stringArray[6]);
            dataPoint.ActiveSatellites.SV5 = ParseDefaultInt(stringArray[7]);
            dataPoint.ActiveSatellites.SV6 = ParseDefaultInt(stringArray[8]);
            dataPoint.ActiveSatellites.SV7 = ParseDefaultInt(stringArray[9]);
            dataPoint.ActiveSatellites.SV8 = ParseDefaultInt(stringArray[10]);
            dataPoint.ActiveSatellites.SV9 = ParseDefaultInt(stringArray[11]);
            dataPoint.ActiveSatellites.SV10 = ParseDefaultInt(stringArray[12]);
            dataPoint.ActiveSatellites.SV11 = ParseDefaultInt(stringArray[13]);
            dataPoint.ActiveSatellites.SV12 = ParseDefaultInt(stringArray[14]);
            dataPoint.ActiveSatellites.Pdop = ParseDefaultInt(stringArray[15]);
            dataPoint.ActiveSatellites.Hdop = ParseDefaultInt(stringArray[16]);
            dataPoint.ActiveSatellites.Vdop = ParseDefaultInt(stringArray[17]);

            return true;
        }

        private bool ProcessVTG(string[] stringArray, DataPoint dataPoint)
        {
            if (!CheckIndex(7, stringArray))
                return false;

            dataPoint.Track.Track = ParseDefaultFloat(stringArray[1]);
            // The reference letters are optional; an empty field leaves the previous reference
            // value in place.
            if (stringArray[2].Length > 0)
            {
                dataPoint.Track.TrackReference = stringArray[2][0];
            }
            dataPoint.Track.Course = ParseDefaultFloat(stringArray[3]);
            if (stringArray[4].Length > 0)
            {
                dataPoint.Track.CourseReference = stringArray[4][0];
            }
            dataPoint.Track.SpeedKnots = ParseDefaultFloat(stringArray[5]);
            // Field 6, the unit letter for knots, is skipped, so the km/h speed comes from field
            // 7.
            dataPoint.Track.SpeedKph = ParseDefaultFloat(stringArray[7]);

            return true;
        }

        private bool ProcessZDA(string[] stringArray, DataPoint dataPoint)
        {
            // No field count check is done here, so a short sentence or a value that doesn't fit
            // "HHmmssddMMyyyy" throws, and Parse then reports the whole file as failed. The time
            // is padded to six digits as in ProcessHead.
            var timeStamp = DateTime.ParseExact(string.Format("{0}{1}{2}{3}", stringArray[1].PadLeft(6, '0'), stringArray[2], stringArray[3], stringArray[4]),
                                                "HHmmssddMMyyyy", CultureInfo.InvariantCulture);

            dataPoint.TimeStamp = timeStamp;
            // EndTime is overwritten by each ZDA sentence, so after parsing it holds the time of
            // the last one read.
            mMapData.EndTime = timeStamp;

            return true;
        }

        /// <summary>
        /// GPSTS takes priority when its value is a non-zero number; otherwise DSPTS is used.
        /// Example: "SEEKT,GPSTS,0,DSPTS,500" gives Ticks = 500, and if neither key is present
        /// Ticks becomes 0.
        /// </summary>
        private bool ProcessTS(string[] stringArray, DataPoint dataPoint)
        {
            int tsval = 0;
            int.TryParse(CheckKey("GPSTS", stringArray), out tsval);
            if (ParseDefaultFloat(CheckKey("GPSTS", stringArray)) != 0)
            {
                dataPoint.Ticks = tsval;
            }
            else
            {
                int.TryParse(CheckKey("DSPTS", stringArray), out tsval);
                dataPoint.Ticks = tsval;
            }

            return true;
        }

        /// <summary>
        /// Only the first field equal to the key counts, and a key that is the last field gives an
        /// empty string, just as a missing key does.
        /// </summary>
        private string CheckKey(string key, string[] entry)
        {
            var result = string.Empty;
            if (entry.Contains(key))
            {
                var position = Array.FindIndex(entry, x => x == key);
                if (position != -1 && position + 1 < entry.Length)
                {
                    result = entry[position + 1];
                }
            }
            return result;
        }

        /// <summary>
        /// True when the array has an element at the given index, i.e. Length is at least index +
        /// 1; CheckIndex(5) needs six elements.
        /// </summary>
        private bool CheckIndex(int index, string[] entry)
        {
            if (entry.Length < index + 1)
                return false;

            return true;
        }

        /// <summary>
        /// Returns 0 for null, empty or non-numeric text; uses the current culture, unlike
        /// ParseDefaultFloat.
        /// </summary>
        private static int ParseDefaultInt(string text)
        {
            int result;
            int.TryParse(text, out result);
            return result;
        }

        /// <summary>
        /// Uses the invariant culture, so '.' is always the decimal separator.
        /// </summary>
        private static float ParseDefaultFloat(string text)
        {
            float result;
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }
    }
}
