using System.Collections.Generic;

namespace WelvaZo.Core
{
	/// <summary>
	/// Templates keyed by lowercase name, so lookup, add and delete ignore case while each template
	/// keeps its original name.
	/// </summary>
	public class FeatureTemplateMap
	{	
		public enum TemplateType : byte
		{
			Unknown = 0,
			Point,
			Line,
			Area,
		}

		// attribute types
		public enum AttributeType : byte
		{
			Single = 0,
			Enum,
			Style,
		}
		
		// attribute data types
		public enum AttributeDataType : byte
		{
			String = 0,
			Int32,
			Float,
			Bool,
		}

		/// <summary>
		/// mClass 0xFFFF is the unset value, the same default used for template classification.
		/// </summary>
		public class StyleMapItem
		{
			public string mName;
			public ushort mClass;

			public StyleMapItem()
			{
				mName = "";
				mClass = 0xFFFF;
			}
		}

		// map of style name to feature classifications
		public class StyleMap : Dictionary<string, ushort>
		{
			public StyleMap()
			{
			}
		}

		public class Attribute
		{
			public string mName;	// i.e., ELEVATION
			public string mDefaultValue;
			public AttributeType mType;
			public AttributeDataType mDataType;
			/// <summary>
			/// Empty list means no allowed-value restriction is reported by HasAllowedValues.
			/// </summary>
			public StringList mAllowedValues;	// only used for single and enum types. we assume for enums this list is fixed
			public StyleMap mStyleMap;	// used for style named types (i.e, POINT_STYLE, LINE_STYLE, AREA_STYLE) 
			public bool mValueEditable;
			public bool mValueInputRequired;	// if true, value must not be empty in user input dlg

			public Attribute()
			{
				mName = "";
				mDefaultValue = "";
				mType = AttributeType.Single;
				mDataType = AttributeDataType.String;
				mAllowedValues = new StringList();
				mStyleMap = new StyleMap();
				mValueEditable = true;
				mValueInputRequired = true;	
			}

			public bool HasAllowedValues() { return !mAllowedValues.IsEmpty(); }
			public bool HasStyleMap() { return mStyleMap.Count > 0; }

			/// <summary>
			/// Order follows dictionary enumeration, not any defined sort.
			/// </summary>
			public StringList GetStyleMapValues()
			{
				StringList values = new StringList();
				foreach (var kvPair in mStyleMap)
				{
					values.Add(kvPair.Key);
				}
				return values;
			}
		} // end of Attribute class

		// attribute list
		public class AttributeList : ListEx<Attribute>
		{
			public AttributeList()
			{
			}

			public AttributeList(int aCapacity)
				: base(aCapacity)
			{
			}
		} // end of AttributeList class


		// feature template class
		public class Template
		{
			public string mName;
			public string mDescription;
			public TemplateType mType;
			public ushort mDefaultFeatureClassification;
			public string mDefaultFeatureName;
			public string mDefaultFeatureDescription;
			public AttributeList mFeatureAttributes;

			public Template()
			{
				mName = "";
				mDescription = "";
				mType = TemplateType.Unknown;
				mDefaultFeatureClassification = 0xFFFF;
				mDefaultFeatureName = "";
				mDefaultFeatureDescription = "";
				mFeatureAttributes = new AttributeList();
			}

			// copy constructor of sorts. the feature attribute list reference is shared with the source template
			public Template(Template aTemplate)
			{
				mName = aTemplate.mName;
				mDescription = aTemplate.mDescription;
				mType = aTemplate.mType;
				mDefaultFeatureClassification = aTemplate.mDefaultFeatureClassification;
				mDefaultFeatureName = aTemplate.mDefaultFeatureName;
				mDefaultFeatureDescription = aTemplate.mDefaultFeatureDescription;
				mFeatureAttributes = aTemplate.mFeatureAttributes;
			}

			// return first attribute that has a style map. if none, return null
			public Attribute GetFeatureStyleMapAttribute()
			{
				foreach (Attribute curAttr in mFeatureAttributes)
				{
					if (curAttr.HasStyleMap())
					{
						return curAttr;
					}
				}
				return null;
			}
		}

		// map of names to templates
		private class InternalFeatureTemplateMap : Dictionary<string, Template>
		{
			public InternalFeatureTemplateMap()
			{
			}
		}
		private InternalFeatureTemplateMap mMap;

		// template list
		public class TemplateList : ListEx<Template>
		{
			public TemplateList()
			{
			}

			public TemplateList(int aCapacity)
				: base(aCapacity)
			{
			}
		}

		public FeatureTemplateMap()
		{
			mMap = new InternalFeatureTemplateMap();
		}

		/// <summary>
		/// Returns stored names with their original case, not the lowercase keys.
		/// </summary>
		public StringList GetFeatureTemplateNames()
		{
			StringList names = new StringList();

			foreach (var curTemplateName in mMap.Keys)
			{
				names.Add(mMap[curTemplateName].mName);
			}
			return names;
		}
		
		// can pass null string here
		public bool HasTemplate(string aName)
		{
			if (!string.IsNullOrEmpty(aName))
			{
				// use all lowercase for searches
				var key = aName.ToLower();
				return mMap.ContainsKey(key);
			}
			return false;
		}

		// will be null if not found
		public Template GetTemplate(string aName)
		{
			Template t = null;

			if (HasTemplate(aName))
			{
				// use all lowercase for searches
				var key = aName.ToLower();
				t = mMap[key];
			}

			return t;
		}

		// add template. will fail if name is empty or already exists
		public bool AddTemplate(Template aTemplate)
		{
			// Names that differ only in case count as duplicates and are rejected; an existing
			// entry is never replaced.
			if (!string.IsNullOrEmpty(aTemplate.mName) && !HasTemplate(aTemplate.mName))
			{
				// use all lowercase for searches
				var key = aTemplate.mName.ToLower();

				// add item
				mMap[key] = aTemplate;
				return true;
			}
			return false;
		}

		public bool DeleteTemplate(string aName)
		{
			if (HasTemplate(aName))
			{
				// use all lowercase for searches
				var key = aName.ToLower();

				mMap.Remove(key);
				return true;
			}
			return false;
		}

		public void Clear()
		{
			mMap.Clear();
		}

		// static file w/r methods
		public static bool LoadTemplatesFromXmlFile(string aFilename, ref TemplateList aTemplates)
		{
			return FileSysUtils.LoadFeatureTemplatesFromXmlFile(aFilename, ref aTemplates);
		}
		public static bool SaveTemplatesToXmlFile(string aFilename, TemplateList aTemplates)
		{
			return FileSysUtils.SaveFeatureTemplatesToXmlFile(aFilename, aTemplates);
		}

		// static helper functions
		public static string AttributeDataTypeToUiString(AttributeDataType aType)
		{
			switch (aType)
			{
				case AttributeDataType.String: 
					return Localization.GetString("core_string");
				case AttributeDataType.Int32:
					return Localization.GetString("core_integer");
				case AttributeDataType.Float: 
					return Localization.GetString("core_float");
				case AttributeDataType.Bool:
					return Localization.GetString("core_bool");
				default:
					// error, invalid enum value
					return "???";
			}
		}

		// returns empty if not found
		public static string GetCustomFeatureClassificationName(TemplateType aTemplateType, ushort aClass)
		{
			string name = "";

			// iterate over present style list and look for matching items
			if (aClass >= 512)
			{
				switch (aTemplateType)
				{
					case TemplateType.Point:
					{
						name = FeaturePoint.GetPointStyle((FeatureClass.PointFeatureClass)aClass).mDesc;
						break;
					}
					case TemplateType.Line:
					{
						name = FeatureLine.GetLineTypeInfo((FeatureClass.LineFeatureClass)aClass).mDesc;
						break;
					}
					case TemplateType.Area:
					{
						name = FeatureArea.GetAreaTypeInfo((FeatureClass.AreaFeatureClass)aClass).mDesc;
						break;
					}
				}
			}
			return name;
		}

		// returns 0 if aClass, the template's or a style map item's class, is not a custom classification
		public static ushort GetCustomFeatureClassificationByName(Template aTemplate, ushort aClass, string aName)
		{
			ushort featureClass = 0;
			// Below 512 the class is a built-in one and 0 is returned. An unmatched name falls
			// back to a fixed class per geometry type.
			if (aClass >= 512)
			{
				var ot = aTemplate.mType;
				if (ot == TemplateType.Point)
				{
					FeatureClass.PointFeatureClass pc = (FeatureClass.PointFeatureClass)aClass;
					if (FeaturePoint.GetTypeByName(aName, ref pc))
					{
						featureClass = (ushort)pc;
					}
					else
					{
						// if not found assign POINT class
						featureClass = 100;
					}
				}
				else if (ot == TemplateType.Line)
				{
					FeatureClass.LineFeatureClass lc = (FeatureClass.LineFeatureClass)aClass;
					if (FeatureLine.GetTypeByName(aName, ref lc))
					{
						featureClass = (ushort)lc;
					}
					else
					{
						// if not found assign LINE class
						featureClass = 50;
					}
				}
				else if (ot == TemplateType.Area)
				{
					FeatureClass.AreaFeatureClass ac = (FeatureClass.AreaFeatureClass)aClass;
					if (FeatureArea.GetTypeByName(aName, ref ac))
					{
						featureClass = (ushort)ac;
					}
					else
					{
						// if not found assign AREA class
						featureClass = 90;
					}
				}
			}

			return featureClass;
		}

		// given a classification, ensure that it is a valid class name for the template. if not assign default class from template
		public static void ValidateFeatureClassification(Template aTemplate, ref ushort aClass)
		{		
			if (aTemplate == null)
			{
				return;
			}

			// Round-trips the class through its description; Unknown templates leave aClass
			// untouched.
			switch (aTemplate.mType)
			{
				case TemplateType.Point:
				{
					FeatureClass.PointFeatureClass pc = (FeatureClass.PointFeatureClass)aClass;
					FeaturePoint.GetTypeByName(FeaturePoint.GetPointStyle(pc).mDesc, ref pc);
					aClass = (ushort)pc;
					break;
				}

				case TemplateType.Line:
				{
					FeatureClass.LineFeatureClass lc = (FeatureClass.LineFeatureClass)aClass;
					FeatureLine.GetTypeByName(FeatureLine.GetLineTypeInfo(lc).mDesc, ref lc);
					aClass = (ushort)lc;
					break;
				}

				case TemplateType.Area:
				{
					FeatureClass.AreaFeatureClass ac = (FeatureClass.AreaFeatureClass)aClass;
					FeatureArea.GetTypeByName(FeatureArea.GetAreaTypeInfo(ac).mDesc, ref ac);
					aClass = (ushort)ac;
					break;
				}
			}
		}

		// to support integer data types, we allow strings that end in .0 for example
		public static bool IsAttrValueValid(string aValue, AttributeDataType aType, bool aIsRequired)
		{
			bool isValid = false;

			switch (aType)
			{
				// Only strings honour aIsRequired; numeric and bool types reject values their
				// parsers reject, whatever aIsRequired says.
				case AttributeDataType.String: 
					if (aIsRequired)
					{
						isValid = !string.IsNullOrEmpty(aValue);
					}
					else
					{ 
						// if not required then string var is always valid, can be empty
						isValid = true;
					}
					break;
				case AttributeDataType.Int32:
					isValid = StringUtils.IsValidInt32(aValue);
					break;
				case AttributeDataType.Float:
					isValid = StringUtils.IsValidNumber(aValue);
					break;
				case AttributeDataType.Bool:
					// Throws on a null value; accepted forms are 0/1, true/false and yes/no in any
					// case.
					string sval = aValue.ToLower();
					if (sval == "0")
					{ 
						isValid = true; 
					} 
					else if (sval == "1")
					{ 
						isValid = true; 
					} 
					else if (sval == "false")
					{ 
						isValid = true; 
					} 
					else if (sval == "true")
					{ 
						isValid = true; 
					}
					else if (sval == "no")
					{ 
						isValid = true; 
					} 
					else if (sval == "yes")
					{ 
						isValid = true; 
					}
					break; 
				default:
					exc.Assert(false);
					break;
			}

			return isValid;
		}

	} // end of FeatureTemplateMap class
} // end of namespace WelvaZo
