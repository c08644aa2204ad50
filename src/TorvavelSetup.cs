/*
 * Loads tag definitions from UST_Tags.xml, which sits next to the executing assembly, and converts
 * values between scaled values and raw register values. TorvavelSetup parses the file into a
 * static USTTags list that every instance shares, and a static reference count decides when a
 * later construction must read the file again. Each XML record becomes one USTTag whose Address is
 * its index plus a fixed offset. Callers look tags up by constant name and then use the tag's
 * Factor and TypeNo to scale and decode raw values. Conversion and record-parsing errors are
 * logged and rethrown, while a failure reading the file as a whole is only logged.
 */
using System;
using System.Reflection;
using System.Xml;
using ABB.Robotics.AW.Diagnostics;
using ABB.Robotics.TpsArc.Windows.Forms.Helpers;
using System.Globalization;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
	///<summary>
	/// The Torvavel USTTag struct holds one constant (USTTag) with all related data.
	/// 
	///</summary>
	public struct USTTag
    {

		#region Properties

		///<summary>
		///Get/Set the tag index.
		///</summary>
		public int Index { get; internal set; }

		///<summary>
		///Get/Set the tag address.
		///</summary>
		public int Address { get; internal set; }

		///<summary>
		///Get/Set the tag group name.
		///</summary>
		public string GroupName { get; internal set; }

		///<summary>
		///Get/Set the tag value name.
		///</summary>
		public string ValueName { get; internal set; }

		///<summary>
		///Get/Get the tag group number.
		///</summary>
		public int GroupNo { get; internal set; }

		///<summary>
		///Get/Set the constant name.
		///</summary>
		public string ConstantName { get; internal set; }

		///<summary>
		///Get/Set the tag type number (Integer, Word, Boolean).
		///</summary>
		public USTTagTypeNo TypeNo { get; internal set; }

		///<summary>
		///Get/Set the tag conversion factor.
		///</summary>
		public float Factor { get; internal set; }

		///<summary>
		///Get/Set the tag unit.
		///</summary>
		public string Unit { get; internal set; }

		///<summary>
		///Get/Set the tag description.
		///</summary>
		public string Description { get; internal set; }

		///<summary>
		///Get/Set the tag writable-flag.
		///</summary>
		public bool Writeable { get; internal set; }

		///<summary>
		///Get/Set the tag readable-flag.
		///</summary>
		public bool Readable { get; internal set; }

		///<summary>
		///Get/Set the tag functiontable-flag.
		///</summary>
		public bool UseInFunctionTable { get; internal set; }

		///<summary>
		///Get/Set the tag minrefresh value.
		///</summary>
		public int MinRefresh { get; internal set; }

		///<summary>
		///Get/Set the tag rcu-route-flag.
		///</summary>
		public bool RCURoute { get; internal set; }

		#endregion

		#region Private Methods / Functions
		#endregion

		#region Public Methods / Functions


		///<summary>
		///Get tag raw value.
		///</summary>
		public uint ConvertToRaw(int data)
        {
            try
            {
                // Dividing by the float Factor gives float division before rounding: with Factor
                // 0.1, an input of 25 becomes 250.
                data = (int)Math.Round((data / this.Factor));
                ushort uVal;
                // Negative results are stored as a 16-bit two's-complement word: -5 is negated to
                // 5, then ~5 + 1 wraps to 65531 in the ushort.
                if (data < 0)
                {
                    uVal = (ushort)(-data);
                    uVal = (ushort)(~uVal + 1);
                }
                else
                {
                    uVal = (ushort)data;
                }
                // The ushort widens to uint, so the returned value always lies between 0 and
                // 65535.
                return uVal;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex, this, "ConvertToRaw");
                // The error is logged, then rethrown so the caller still sees the failure.
                throw ex;
            }
        }

		///<summary>
		///Convert tag value.
		///</summary>
		public uint ConvertToRaw(uint data)
        {
            try
            {
                // This overload does no sign handling and no 16-bit encoding. The value is divided
                // by Factor and rounded, so 250 with Factor 0.1 gives 2500.
                return (uint)Math.Round(((float)data / this.Factor));
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex, this, "ConvertToRaw");
                throw ex;
            }
        }

		///<summary>
		///Convert to tag raw value.
		///</summary>
		public uint ConvertToRaw(bool data)
        {
            try
            {
                // True becomes 1 and false becomes 0. Factor is not applied.
                return Convert.ToUInt16(data);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex, this, "ConvertToRaw");
                throw ex;
            }
        }

		/// <summary>
		/// Convert from tag raw value depending on the tags type.
		/// </summary>
		public object ConvertFromRaw(uint rawData)
        {
            try
            {
				// TypeNo picks the decoding. Integer and Word results are multiplied by Factor and
				// come back boxed as float, while Boolean comes back boxed as bool.
				switch (TypeNo)
                {
                    case USTTagTypeNo.Integer:
                        // A set bit 15 marks a negative value: raw 65531 is inverted and
                        // incremented back to 5, then returned as -5 × Factor.
                        if ((rawData >> 15) > 0)
                        {
                            ushort uVal = (ushort)rawData;
                            uVal = (ushort)(~uVal + 1);
                            return -Convert.ToInt16(uVal) * Factor;
                        }
                        // Raw values below 32768 are read as a positive short, so 250 with Factor
                        // 0.1 gives 25.
                        return Convert.ToInt16(rawData) * Factor;
                    case USTTagTypeNo.Word:
                        // Word treats the value as unsigned 0 to 65535 before scaling, with no
                        // sign test.
                        return Convert.ToUInt16(rawData) * Factor;
                    case USTTagTypeNo.Boolean:
                        // Any non-zero raw value reads as true.
                        return Convert.ToBoolean(rawData);
                    default:
                        // A TypeNo outside the three named values ends up here, and the catch
                        // below logs and rethrows it.
                        throw new ApplicationException("Unknown data type");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex, this, "ConvertFromRaw");
                throw ex;
            }
        }

		///<summary>
		///Convert to tag raw value to value. 
		///</summary>
		public string ConvertFromRawToString(uint rawData)
        {
            object data;
            try 
            {
                data = ConvertFromRaw(rawData);
                // Floats are formatted with the invariant culture, so the decimal separator is a
                // period whatever the current culture, for example 2.5. Booleans print as True or
                // False.
                if((data.GetType() == typeof(Single))) 
                {
                    return ((Single)data).ToString(CultureInfo.InvariantCulture);
                }
                return data.ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex, this, "ConvertFromRawToString");
                throw ex;
            }
        }
		#endregion
	}

	///<summary>
	/// The Torvavel TorvavelSetup class hold connection to the Torvavel Setup xml file.
	///</summary>
	public class TorvavelSetup : IDisposable
    {
        #region IDisposable-members
        /// <summary>
        /// Makes Dispose take effect once per instance, so each instance lowers the shared count at
        /// most once.
        /// </summary>
        private bool _disposed;
        #endregion


        #region IDisposable Members
		/// <summary>
		/// Returns the static list, so all instances see the same list object.
		/// </summary>
		public USTTags USTTags
        {
            get { return _Tags; }
        }

		public TorvavelSetup()
        {
            // Only the construction that raises the count from zero builds and fills a fresh list,
            // and later instances reuse it. Once every instance has been disposed the count is
            // back at 0, so the next construction reads the file again into a new list.
            if (_RefCount++ == 0)
            {
                _Tags = new USTTags();
                ReadSetupInformation();
            }
        }

		///<summary>
		///Destructor.
		///</summary>
		~TorvavelSetup()
        {
            // The finalizer also lowers the count, so an instance that is never disposed
            // explicitly gives up its share when it is collected.
            Dispose(false);
        }

		///<summary>
		///implement IDisposable.
		///</summary>
		public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		///<summary>
		///Dipose.
		///</summary>
		private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Clamped at zero so the constructor's zero test still triggers a re-read.
                if (--_RefCount <= 0)
                {
                    _RefCount = 0;
                }
                _disposed = true;
            }
        }

		///<summary>
		///Read constants from xml file.
		///</summary>
		private void ReadSetupInformation() 
        {
            try
            {
                string assemblyDirectory = FileSystemHelper.GetAssemblyDirectory(Assembly.GetExecutingAssembly());
                // The path is built from the assembly directory, so the file must be named
                // UST_Tags.xml and sit in that directory.
                string fileName = assemblyDirectory + "\\UST_Tags.xml";
                using (XmlTextReader xmlReader = new XmlTextReader(fileName))
                {
                    // With no resolver, external DTDs and entities named in the file are not
                    // fetched.
                    xmlReader.XmlResolver = null;
                    if (xmlReader != null)
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                string localName = xmlReader.Name;
                                // Only elements whose name matches the record name become tags,
                                // and other element names fall through.
                                switch (localName)
                                {
                                    case UstTagValIndexSorted:
                                        // ReadSubtree limits ReadUSTTag to this one record, so
                                        // each record adds one tag even if some of its fields are
                                        // missing.
                                        this.USTTags.Add(ReadUSTTag(xmlReader.ReadSubtree()));
                                        break;
                                }
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // A failure such as a missing file or malformed XML is only logged. The list keeps
                // the tags read so far and may be empty, and later lookups then find nothing.
                Debug.WriteLine(ex, this, "ReadSetupInformation");
            }
        }

		///<summary>
		///Read UST Tag.
		///</summary>
		private USTTag ReadUSTTag(XmlReader reader)
        {
            // A field whose element is absent keeps its default: 0, false or null.
            USTTag tag = new USTTag();
            try
            {
                if (reader != null)
                {
                    // Positions the reader on the record element, and the loop below then visits
                    // its children.
                    reader.MoveToContent();
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Child names not listed are ignored. Each ReadElementContentAs call
                            // reads the text of the current child element.
                            switch (reader.Name)
                            {
                                case UstIndex:
                                    tag.Index = reader.ReadElementContentAsInt();
                                    // Address is derived, not read from the file: an index of 10
                                    // gives 10 + 57344 = 57354.
                                    tag.Address = tag.Index + UstAddressOffset;
                                    break;
                                case UstGroupName:
                                    tag.GroupName = reader.ReadElementContentAsString();
                                    break;
                                case UstValueName:
                                    tag.ValueName = reader.ReadElementContentAsString();
                                    break;
                                case UstGroupNumber:
                                    tag.GroupNo = reader.ReadElementContentAsInt();
                                    break;
                                case UstConstantName:
                                    tag.ConstantName = reader.ReadElementContentAsString();
                                    break;
                                case UstTypeNumber:
                                    // The cast accepts any integer. Numbers other than 0, 1 and 4
                                    // give a TypeNo that ConvertFromRaw rejects with an exception.
                                    tag.TypeNo = (USTTagTypeNo)reader.ReadElementContentAsInt();
                                    break;
                                case UstFactor:
                                    tag.Factor = reader.ReadElementContentAsFloat();
                                    break;
                                case UstUnit:
                                    tag.Unit = reader.ReadElementContentAsString();
                                    break;
                                case UstDescription:
                                    // Turns the two-character sequence backslash-n stored in the
                                    // file into a real line break.
                                    tag.Description = reader.ReadElementContentAsString().Replace("\\n", "\n");
                                    break;
                                case UstWriteable:
                                    // Only the value 1 means true, and 0 or any other number gives
                                    // false. The same rule applies to Readable, UseInFunctionTable
                                    // and RCURoute.
                                    tag.Writeable = (reader.ReadElementContentAsInt() == 1);
                                    break;
                                case UstReadable:
                                    tag.Readable = (reader.ReadElementContentAsInt() == 1);
                                    break;
                                case UstUseInFunctionTable:
                                    tag.UseInFunctionTable = (reader.ReadElementContentAsInt() == 1);
                                    break;
                                case UstMinRefresh:
                                    tag.MinRefresh = reader.ReadElementContentAsInt();
                                    break;
                                case UstRCUroute:
                                    tag.RCURoute = (reader.ReadElementContentAsInt() == 1);
                                    break;
                            }
                        }
                    }
                }
                return tag;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex, this, "ReadUSTTag");
                // The error is rethrown, and ReadSetupInformation catches it and stops reading
                // further records.
                throw ex;
            }
        }
        #endregion
        #region Private Members

        /// <summary>
        /// This single instance holds the UST tags read from the setup file
        /// </summary>
        private static USTTags _Tags;

        /// <summary>
        /// Number of Objects that are using a reference to this instance
        /// </summary>
        private static int _RefCount = 0;

        /// <summary>
        /// Element name of one tag record. In this name, _x0020_ is the standard XML escape for a
        /// space.
        /// </summary>
        private const string UstTagValIndexSorted	= "SendValConfig_x0020_ValIndexSorted";
        /// <summary>
        /// Child element names within a record, matched exactly and case-sensitively by the switch
        /// in ReadUSTTag.
        /// </summary>
        private const string UstIndex				= "nIndex";
        private const string UstGroupName			= "Groups.sName";
        private const string UstValueName			= "ValTab.sName";
        private const string UstGroupNumber			= "Groups.nNumber";
        private const string UstConstantName		= "ValTab.nNumber";
        private const string UstTypeNumber			= "VarType.nNumber";
        private const string UstFactor				= "nFactor";
        private const string UstUnit				= "sUnit";
        private const string UstDescription			= "sDescription";
        private const string UstWriteable			= "Writeable";
        private const string UstReadable			= "Readable";
        private const string UstUseInFunctionTable	= "UseInFunctionTable";
        private const string UstMinRefresh			= "wMinRefresh";
        private const string UstRCUroute			= "RCU_Route";
        /// <summary>
        /// Added to every tag's index to form its Address.
        /// </summary>
        private const int UstAddressOffset			= 57344;
        #endregion
    }
}
