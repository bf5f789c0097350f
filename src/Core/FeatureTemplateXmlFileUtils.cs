/*
 * Saves a list of feature templates as an indented XML file and loads them back. The writer emits
 * the markup by hand, passing free text through ExportUtils.FixupXmlString, and adds a custom
 * classification name next to any classification of 512 or more. The reader streams the file with
 * XmlReader. Start tags create the template, attribute, style map or style map item being built,
 * text nodes store the element text, and end tags copy that text into the open object or attach a
 * finished object to its parent. Private converters turn the enum values into lowercase words and
 * back.
 */
using System;
using WelvaZo.Core;

namespace WelvaZo.Core
{
	using PINT = Int32;
	using LPINT = Int32;
	using UINT = UInt32;
	using LPUINT = UInt32;
	using PLONG = Int32;
	using LPLONG = Int32;
	using PULONG = UInt32;
	using PUINT = UInt32;
	using INT_PTR = System.Int64;
	using UINT_PTR = System.UInt64;
	using LONG_PTR = System.Int64;
	using ULONG_PTR = System.UInt64;

	public static class FeatureTemplateXmlFileUtils
	{
		/// <summary>
		/// aTemplates is replaced only when parsing succeeds; on failure it keeps its previous
		/// value.
		/// </summary>
		public static bool LoadFeatureTemplatesFromXmlFile(String aFilename, ref FeatureTemplateMap.TemplateList aTemplates)
		{
			FeatureTemplateXmlReader tTemplateReader = new FeatureTemplateXmlReader();
			if (tTemplateReader.Parse(aFilename))
			{
				aTemplates = tTemplateReader.GetTemplates();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns false only when the file cannot be opened; results of the individual writes are
		/// not checked. Every line ends in CRLF, and nesting is shown by three-space indents.
		/// </summary>
		public static bool SaveFeatureTemplatesToXmlFile(String aFilename, FeatureTemplateMap.TemplateList aTemplates)
		{
			BufferedFile tFile = new BufferedFile();
			if (!tFile.Open(aFilename))
				return false;

			String tStr = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>" + "\r\n";
			tFile.Write(tStr, false);

			tStr = @"<FeatureTemplates>" + "\r\n";
			tFile.Write(tStr, false);

			String tTemplateTypeStr, tAttrDataTypeStr;

			for (int i = 0; i < aTemplates.Count; ++i)
			{
				FeatureTemplateMap.Template tTemplate = aTemplates[i];

				tStr = @"   <FeatureTemplate>" + "\r\n";
				tFile.Write(tStr, false);

				// Names, descriptions and values are converted to UTF-8, then escaped or wrapped
				// in CDATA, so characters such as < or & are stored as text and not read as
				// markup.
				tStr = String.Format("      <TemplateName>{0}</TemplateName>" + "\r\n", ExportUtils.FixupXmlString(tTemplate.mName, true, false));
				tFile.Write(tStr, false);

				tStr = String.Format("      <TemplateDescription>{0}</TemplateDescription>" + "\r\n", ExportUtils.FixupXmlString(tTemplate.mDescription, true, false));
				tFile.Write(tStr, false);

				tTemplateTypeStr = TemplateTypeToXmlString(tTemplate.mType);
				tStr = String.Format("      <TemplateType>{0}</TemplateType>" + "\r\n", tTemplateTypeStr);
				tFile.Write(tStr, false);

				tStr = String.Format("      <FeatureClassification>{0}</FeatureClassification>" + "\r\n", tTemplate.mDefaultFeatureClassification);
				tFile.Write(tStr, false);

				// A class of 512 or more also gets its name written, which the reader passes to
				// GetCustomFeatureClassificationByName; lower classes are stored as the number
				// alone.
				if (tTemplate.mDefaultFeatureClassification >= 512)
				{
					String tClassName = FeatureTemplateMap.GetCustomFeatureClassificationName(tTemplate.mType, tTemplate.mDefaultFeatureClassification);
					// Custom class names skip the UTF-8 conversion that the other free text gets.
					tStr = String.Format("      <CustomFeatureClassificationName>{0}</CustomFeatureClassificationName>" + "\r\n", ExportUtils.FixupXmlString(tClassName, false, false));
					tFile.Write(tStr, false);
				}

				tStr = String.Format("      <DefaultFeatureName>{0}</DefaultFeatureName>" + "\r\n", ExportUtils.FixupXmlString(tTemplate.mDefaultFeatureName, true, false));
				tFile.Write(tStr, false);

				tStr = String.Format("      <DefaultFeatureDescription>{0}</DefaultFeatureDescription>" + "\r\n", ExportUtils.FixupXmlString(tTemplate.mDefaultFeatureDescription, true, false));
				tFile.Write(tStr, false);

				// A template without attributes has no Attributes block at all.
				if (tTemplate.mFeatureAttributes.Count > 0)
				{
					tStr = @"      <Attributes>" + "\r\n";
					tFile.Write(tStr, false);

					for (int j = 0; j < tTemplate.mFeatureAttributes.Count; ++j)
					{
						FeatureTemplateMap.Attribute tAttribute = tTemplate.mFeatureAttributes[j];

						tStr = @"         <Attribute>" + "\r\n";
						tFile.Write(tStr, false);

						tStr = String.Format("            <Name>{0}</Name>" + "\r\n", ExportUtils.FixupXmlString(tAttribute.mName, true, false));
						tFile.Write(tStr, false);

						tStr = String.Format("            <Value>{0}</Value>" + "\r\n", ExportUtils.FixupXmlString(tAttribute.mDefaultValue, true, false));
						tFile.Write(tStr, false);

						tAttrDataTypeStr = AttributeDataTypeToXmlString(tAttribute.mDataType);
						tStr = String.Format("            <Type>{0}</Type>" + "\r\n", tAttrDataTypeStr);
						tFile.Write(tStr, false);

						tStr = String.Format("            <ValueEditable>{0}</ValueEditable>" + "\r\n", tAttribute.mValueEditable ? "true" : "false");
						tFile.Write(tStr, false);

						tStr = String.Format("            <ValueInputRequired>{0}</ValueInputRequired>" + "\r\n", tAttribute.mValueInputRequired ? "true" : "false");
						tFile.Write(tStr, false);

						if (tAttribute.mAllowedValues.Count > 0)
						{
							// The values are joined into one comma-separated string, e.g. ["low",
							// "high"] becomes "low,high". Commas are in FixupXmlString's plain
							// set, so this stays plain text unless a value holds other characters,
							// and the reader splits it on commas again.
							String tAllowedValuesStr = "";
							for (int a = 0; a < tAttribute.mAllowedValues.Count; ++a)
							{
								tAllowedValuesStr += tAttribute.mAllowedValues[a];
								if (a < tAttribute.mAllowedValues.Count - 1)
									tAllowedValuesStr += ",";
							}

							tStr = String.Format("            <AllowedValues>{0}</AllowedValues>" + "\r\n", ExportUtils.FixupXmlString(tAllowedValuesStr, true, false));
							tFile.Write(tStr, false);
						}

						if (tAttribute.HasStyleMap())
						{
							tStr = @"            <StyleMap>" + "\r\n";
							tFile.Write(tStr, false);

							// Each map entry becomes one StyleMapItem, holding the key as Value
							// and the class number.
							foreach (var tItemPair in tAttribute.mStyleMap)
							{
								String tItemKey = tItemPair.Key;
								ushort tItemClass = tItemPair.Value;

								tStr = @"               <StyleMapItem>" + "\r\n";
								tFile.Write(tStr, false);

								tStr = String.Format("                  <Value>{0}</Value>" + "\r\n", ExportUtils.FixupXmlString(tItemKey, true, false));
								tFile.Write(tStr, false);

								tStr = String.Format("                  <FeatureClassification>{0}</FeatureClassification>" + "\r\n", tItemClass);
								tFile.Write(tStr, false);

								// The item's own class decides, and the reader applies the same rule.
								if (tItemClass >= 512)
								{
									String tClassName = FeatureTemplateMap.GetCustomFeatureClassificationName(tTemplate.mType, tItemClass);
									tStr = String.Format("                  <CustomFeatureClassificationName>{0}</CustomFeatureClassificationName>" + "\r\n", ExportUtils.FixupXmlString(tClassName, false, false));
									tFile.Write(tStr, false);
								}

								tStr = @"               </StyleMapItem>" + "\r\n";
								tFile.Write(tStr, false);
							}

							tStr = @"            </StyleMap>" + "\r\n";
							tFile.Write(tStr, false);
						}

						tStr = @"         </Attribute>" + "\r\n";
						tFile.Write(tStr, false);
					}

					tStr = @"      </Attributes>" + "\r\n";
					tFile.Write(tStr, false);
				}

				tStr = @"   </FeatureTemplate>" + "\r\n";
				tFile.Write(tStr, false);
			}

			tStr = @"</FeatureTemplates>" + "\r\n";
			tFile.Write(tStr, false);

			tFile.Close();

			return true;
		}

		/// <summary>
		/// Unrecognised types are written as "unknown", which XmlStringToTemplateType reads back as
		/// Unknown.
		/// </summary>
		private static String TemplateTypeToXmlString(FeatureTemplateMap.TemplateType aType)
		{
			String tTemplateTypeStr;

			switch (aType)
			{
				case FeatureTemplateMap.TemplateType.Point: tTemplateTypeStr = "point"; break;
				case FeatureTemplateMap.TemplateType.Line: tTemplateTypeStr = "line"; break;
				case FeatureTemplateMap.TemplateType.Area: tTemplateTypeStr = "area"; break;
				default: tTemplateTypeStr = "unknown"; break;
			}

			return tTemplateTypeStr;
		}

		/// <summary>
		/// Lower-cases the text first, so "Point" and "POINT" both match.
		/// </summary>
		private static FeatureTemplateMap.TemplateType XmlStringToTemplateType(String aStr)
		{
			String tStr = aStr.ToLower();
			if (tStr.CompareTo("point") == 0)
				return FeatureTemplateMap.TemplateType.Point;
			else if (tStr.CompareTo("line") == 0)
				return FeatureTemplateMap.TemplateType.Line;
			else if (tStr.CompareTo("area") == 0)
				return FeatureTemplateMap.TemplateType.Area;
			return FeatureTemplateMap.TemplateType.Unknown;
		}

		private static String AttributeDataTypeToXmlString(FeatureTemplateMap.AttributeDataType aType)
		{
			switch (aType)
			{
				case FeatureTemplateMap.AttributeDataType.String: return "string";
				case FeatureTemplateMap.AttributeDataType.Int32: return "int32";
				case FeatureTemplateMap.AttributeDataType.Float: return "float";
				case FeatureTemplateMap.AttributeDataType.Bool: return "bool";
				default: return "unknown";
			}
		}

		/// <summary>
		/// Matching ignores case. Unlike the template type, unknown text falls back to String, and
		/// that includes the "unknown" that AttributeDataTypeToXmlString writes.
		/// </summary>
		public static FeatureTemplateMap.AttributeDataType XmlStringToAttributeDataType(String aStr)
		{
			if (String.Compare(aStr, "string", true) == 0)
				return FeatureTemplateMap.AttributeDataType.String;
			else if (String.Compare(aStr, "int32", true) == 0)
				return FeatureTemplateMap.AttributeDataType.Int32;
			else if (String.Compare(aStr, "float", true) == 0)
				return FeatureTemplateMap.AttributeDataType.Float;
			else if (String.Compare(aStr, "bool", true) == 0)
				return FeatureTemplateMap.AttributeDataType.Bool;

			return FeatureTemplateMap.AttributeDataType.String;
		}

		/// <summary>
		/// Builds templates from XmlReader node events. At most one object of each kind is open at
		/// a time. Which object an end tag fills depends on which of them are open, so the nesting
		/// written by SaveFeatureTemplatesToXmlFile must be kept.
		/// </summary>
		private class FeatureTemplateXmlReader
		{
			private FeatureTemplateMap.TemplateList mTemplates;
			private FeatureTemplateMap.Template mCurrentTemplate;
			private FeatureTemplateMap.Attribute mCurrentAttribute;
			private FeatureTemplateMap.StyleMap mCurrentStyleMap;
			private FeatureTemplateMap.StyleMapItem mCurrentStyleMapItem;
			/// <summary>
			/// Holds the text of the most recent text or CDATA node. It is cleared on every start
			/// tag, so an element written as an empty tag pair yields an empty string.
			/// </summary>
			private String mCurElemText;

			public FeatureTemplateXmlReader()
			{
				mTemplates = new FeatureTemplateMap.TemplateList();
				mCurrentTemplate = null;
				mCurrentAttribute = null;
				mCurrentStyleMap = null;
				mCurrentStyleMapItem = null;
				mCurElemText = "";
			}

			public bool Parse(String aFilename)
			{
				// The file is decoded as UTF-8, matching the writer's declaration and the UTF-8
				// conversion it applies to strings before writing.
				using (System.IO.StreamReader tStreamReader = new System.IO.StreamReader(aFilename, System.Text.Encoding.UTF8))
				{
					// The stream and XmlReader are created before the try block, so a missing or
					// unreadable file throws to the caller rather than returning false.
					using (System.Xml.XmlReader tXmlReader = System.Xml.XmlReader.Create(tStreamReader))
					{
						try
						{
							// Indentation between tags arrives as whitespace nodes, which fall
							// through the switch and leave the stored text alone. Escaped
							// characters come back decoded in Value, and CDATA content comes back
							// without its markers, which undoes FixupXmlString.
							while (tXmlReader.Read())
							{
								switch (tXmlReader.NodeType)
								{
									case System.Xml.XmlNodeType.Element: StartElement(tXmlReader.Name); break;
									case System.Xml.XmlNodeType.Text: mCurElemText = tXmlReader.Value; break;
									case System.Xml.XmlNodeType.CDATA: mCurElemText = tXmlReader.Value; break;
									case System.Xml.XmlNodeType.EndElement: EndElement(tXmlReader.Name); break;
									case System.Xml.XmlNodeType.Attribute: break;
								}
							}
						}
						catch (Exception e)
						{
							// Malformed XML ends here, and so does an Attribute element outside
							// any FeatureTemplate, because its end tag adds to a null template.
							// Templates finished before the error are not handed to the caller.
							exc.ReportException(e);
							return false;
						}
					}
				}

				return true;
			}

			public FeatureTemplateMap.TemplateList GetTemplates()
			{
				return mTemplates;
			}

			private void StartElement(String aName)
			{
				mCurElemText = ""; // Reset the member text string

				// A second start tag of the same kind replaces the open object; one whose end tag
				// was never seen is dropped, not saved.
				if (String.Compare(aName, "FeatureTemplate", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
					{
						mCurrentTemplate = null;
					}
					mCurrentTemplate = new FeatureTemplateMap.Template();
				}
				else if (String.Compare(aName, "Attribute", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentAttribute != null)
					{
						mCurrentAttribute = null;
					}
					mCurrentAttribute = new FeatureTemplateMap.Attribute();
				}
				else if (String.Compare(aName, "StyleMap", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentStyleMap != null)
					{
						mCurrentStyleMap = null;
					}
					mCurrentStyleMap = new FeatureTemplateMap.StyleMap();
				}
				else if (String.Compare(aName, "StyleMapItem", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentStyleMapItem != null)
					{
						mCurrentStyleMapItem = null;
					}
					mCurrentStyleMapItem = new FeatureTemplateMap.StyleMapItem();
				}
			}

			/// <summary>
			/// Leaf elements copy mCurElemText into the innermost open object that owns them.
			/// Closing container elements hand the finished object to its parent and clear its
			/// slot.
			/// </summary>
			private void EndElement(String aName)
			{
				if (String.Compare(aName, "TemplateName", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
						mCurrentTemplate.mName = mCurElemText;
				}
				else if (String.Compare(aName, "TemplateDescription", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
						mCurrentTemplate.mDescription = mCurElemText;
				}
				else if (String.Compare(aName, "TemplateType", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
						mCurrentTemplate.mType = XmlStringToTemplateType(mCurElemText);
				}
				else if (String.Compare(aName, "FeatureClassification", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Inside a StyleMapItem the number is the item's class; elsewhere it is the
					// template default. Text that is not a number from 0 to 65535 parses as 0. The
					// value then goes to ValidateFeatureClassification by reference, which can
					// replace it.
					if (mCurrentStyleMapItem != null)
					{
						ushort tFeatureClass = 0;
						ushort.TryParse(mCurElemText, out tFeatureClass);
						FeatureTemplateMap.ValidateFeatureClassification(mCurrentTemplate, ref tFeatureClass);
						mCurrentStyleMapItem.mClass = tFeatureClass;
					}
					else if (mCurrentTemplate != null)
					{
						ushort tFeatureClass = 0;
						ushort.TryParse(mCurElemText, out tFeatureClass);
						FeatureTemplateMap.ValidateFeatureClassification(mCurrentTemplate, ref tFeatureClass);
						mCurrentTemplate.mDefaultFeatureClassification = tFeatureClass;
					}
				}
				else if (String.Compare(aName, "CustomFeatureClassificationName", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// The same gate as the writer: the class of the open item, or else the template
					// default, must already be 512 or more, so FeatureClassification has to come
					// before CustomFeatureClassificationName.
					ushort tCurrentClass = mCurrentStyleMapItem != null ? mCurrentStyleMapItem.mClass : (mCurrentTemplate != null ? mCurrentTemplate.mDefaultFeatureClassification : (ushort)0);
					if (mCurrentTemplate != null && tCurrentClass >= 512)
					{
						ushort tFeatureClass = FeatureTemplateMap.GetCustomFeatureClassificationByName(mCurrentTemplate, tCurrentClass, mCurElemText);

						if (mCurrentStyleMapItem != null)
							mCurrentStyleMapItem.mClass = tFeatureClass;
						else
							mCurrentTemplate.mDefaultFeatureClassification = tFeatureClass;
					}
				}
				else if (String.Compare(aName, "DefaultFeatureName", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
						mCurrentTemplate.mDefaultFeatureName = mCurElemText;
				}
				else if (String.Compare(aName, "DefaultFeatureDescription", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
						mCurrentTemplate.mDefaultFeatureDescription = mCurElemText;
				}
				else if (String.Compare(aName, "Name", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentAttribute != null)
						mCurrentAttribute.mName = mCurElemText;
				}
				else if (String.Compare(aName, "Value", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Value is shared by attributes and style map items. The open item wins, which
					// works because mCurrentStyleMapItem is cleared when each item closes.
					if (mCurrentStyleMapItem != null)
						mCurrentStyleMapItem.mName = mCurElemText;
					else if (mCurrentAttribute != null)
						mCurrentAttribute.mDefaultValue = mCurElemText;
				}
				else if (String.Compare(aName, "Type", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentAttribute != null)
						mCurrentAttribute.mDataType = XmlStringToAttributeDataType(mCurElemText);
				}
				else if (String.Compare(aName, "ValueEditable", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentAttribute != null)
						mCurrentAttribute.mValueEditable = (String.Compare(mCurElemText, "true", StringComparison.OrdinalIgnoreCase) == 0);
				}
				else if (String.Compare(aName, "ValueInputRequired", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentAttribute != null)
						mCurrentAttribute.mValueInputRequired = (String.Compare(mCurElemText, "true", StringComparison.OrdinalIgnoreCase) == 0);
				}
				else if (String.Compare(aName, "AllowedValues", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Splits the comma-joined text written by the saver back into a list.
					if (mCurrentAttribute != null)
						mCurrentAttribute.mAllowedValues = StringUtils.ParseDelimitedString(mCurElemText, ',', false, true, false, true);
				}
				else if (String.Compare(aName, "StyleMap", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// A style map closed outside any attribute is dropped.
					if (mCurrentStyleMap != null)
					{
						if (mCurrentAttribute != null)
							mCurrentAttribute.mStyleMap = mCurrentStyleMap;
						mCurrentStyleMap = null;
					}
				}
				else if (String.Compare(aName, "StyleMapItem", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// An item is added only while a style map is open; otherwise it is discarded.
					if (mCurrentStyleMapItem != null)
					{
						if (mCurrentStyleMap != null)
							mCurrentStyleMap.Add(mCurrentStyleMapItem.mName, mCurrentStyleMapItem.mClass);
						mCurrentStyleMapItem = null;
					}
				}
				else if (String.Compare(aName, "Attribute", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentAttribute != null)
					{
						// The kind follows from the content: allowed values make it Enum, else a
						// style map makes it Style, else it stays Single. An attribute with both
						// is Enum.
						FeatureTemplateMap.AttributeType tAttrType = FeatureTemplateMap.AttributeType.Single;
						if (mCurrentAttribute.HasAllowedValues())
							tAttrType = FeatureTemplateMap.AttributeType.Enum;
						else if (mCurrentAttribute.HasStyleMap())
							tAttrType = FeatureTemplateMap.AttributeType.Style;

						mCurrentAttribute.mType = tAttrType;
						// Needs an open template; outside one this throws and Parse reports the
						// failure.
						mCurrentTemplate.mFeatureAttributes.Add(mCurrentAttribute);
						mCurrentAttribute = null;
					}
				}
				else if (String.Compare(aName, "FeatureTemplate", StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (mCurrentTemplate != null)
					{
						// Only templates whose end tag is reached are added, in file order.
						mTemplates.Add(mCurrentTemplate);
						mCurrentTemplate = null;
					}
				}
			}
		}
	}
}
