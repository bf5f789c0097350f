/*
 * Reads a plain-text symbol file into line and area features in the global projection. Load reads
 * the file line by line, and DecodeLine fills a shared point list and a shared attribute list. A
 * blank line or the end of the file hands the accumulated record to AddSymbolFeature, which copies
 * both buffers into a new feature before Load clears them for the next record. Style attributes
 * choose the pen and fill, and the presence of CLOSED turns the record into an area.
 */
using System;
using System.Drawing;

namespace WelvaZo.Core
{
    public class VectorSymbolOverlay : VectorOverlay
    {
        public VectorSymbolOverlay(String aFilename) : base(aFilename)
        {
        }

        /// <summary>
        /// If the file cannot be opened, no records are read but CompleteLoad still runs. Any
        /// exception is reported and leaves retVal false, which triggers Unload. Close runs on both
        /// paths because the catch does not rethrow.
        /// </summary>
        public override bool Load()
        {
            bool retVal = false;

            TextFile textFile = new TextFile();
            try
            {        
                // symbols are always defined in lat/lon
                this.SetNativeProjection(CoordinateTransforms.GlobalProjection);

                if (textFile.OpenRead(this.GetFilename()))
                {
                    PolyPoint polyPoints = new PolyPoint();
                    AttrValueList attrValues = new AttrValueList();
                    while (true)
                    {
                        string lineStr = textFile.ReadLine();

                        if (lineStr == null)
                        {
                            // end of file
                            AddSymbolFeature(polyPoints, attrValues);
                            break;
                        }
                        // Consecutive blank lines do no harm because AddSymbolFeature ignores a
                        // record with no points.
                        if (lineStr == "")
                        {
                            // blank line, previous symbol finished
                            AddSymbolFeature(polyPoints, attrValues);

                            polyPoints.Clear();
                            attrValues.Clear();
                            continue;
                        }

                        DecodeLine(lineStr, polyPoints, attrValues);
                    }
                }
                retVal = CompleteLoad();
            }
            catch (Exception ex)
            {
                exc.ReportException(ex, "", "D:\\Development\\SELVOVAN\\GMM_Trunk\\Core\\Formats\\VectorSymbolOverlay.cs", "Load", 79);
            }

            textFile.Close();

            if (!retVal)
            {
                this.Unload();
            }

            return retVal;
        }

        override public void Unload()
        {
        }

        /// <summary>
        /// Tries name=value first, so a line that splits into exactly two fields on '=' is never
        /// read as coordinates. Otherwise exactly two numeric comma-separated fields become a point
        /// with x first, e.g. "12.5,-3" gives (12.5, -3). Three fields, non-numeric fields or an
        /// empty name leave the buffers unchanged.
        /// </summary>
        private void DecodeLine(string aLine, PolyPoint aPoints, AttrValueList aAttrs)
        {
            // try to parse as an attribute
            StringList fields = StringUtils.ParseDelimitedString(aLine, '=', false, true, false, true);
            if (fields.Count == 2)
            {
                string name = fields[0];
                string value = fields[1];

                if (!String.IsNullOrEmpty(name))
                {
                    aAttrs.Add(new AttrValue(name, value));
                }
                return;
            }

            // next try to parse as a coordinate pair on the line
            fields = StringUtils.ParseDelimitedString(aLine, ',', false, true, false, true);
            if (fields.Count == 2)
            {
                if (StringUtils.IsValidNumber(fields[0]) && StringUtils.IsValidNumber(fields[1]))
                {
                    double x = StringUtils.GetDouble(fields[0]);
                    double y = StringUtils.GetDouble(fields[1]);
                    aPoints.Add(new Point2Dd(x, y));
                }
                return;
            }
        }

        /// <summary>
        /// A record without points is dropped even if it has attributes. Defaults are a solid
        /// 1-pixel black pen and a solid black fill. A later duplicate of a style attribute
        /// overrides an earlier one, and CLOSED only needs to be present, whatever its value. All
        /// attributes, style ones included, are stored on the feature.
        /// </summary>
        private void AddSymbolFeature(PolyPoint aPoints, AttrValueList aAttrs)
        {
            if (aPoints.IsEmpty())
            {
                return;
            }
            bool isArea = false;
            UIFactory.Pen.PenStyle penStyle = UIFactory.Pen.PenStyle.SOLID;
            int widthInPixels = 1;
            Color drawColor = Color.Black;
            UIFactory.Brush.BrushStyle brushStyle = UIFactory.Brush.BrushStyle.SOLID;
            Color fillColor = Color.Black;

            foreach (AttrValue av in aAttrs)
            {
                if (String.Compare(av.Name, "CLOSED", true) == 0)
                {
                    isArea = true;
                }
                else if (String.Compare(av.Name, "PEN_STYLE", true) == 0)
                {
                    penStyle = UIFactory.Pen.GetStyleByName(av.Value);
                }
                else if (String.Compare(av.Name, "PEN_WIDTH", true) == 0)
                {
                    widthInPixels = StringUtils.GetInt32(av.Value);
                }
                else if (String.Compare(av.Name, "PEN_COLOR", true) == 0)
                {
                    drawColor = StringUtils.ParseColorString(av.Value);
                }
                else if (String.Compare(av.Name, "FILL_STYLE", true) == 0)
                {
                    brushStyle = UIFactory.Brush.GetStyleByName(av.Value);
                }
                else if (String.Compare(av.Name, "FILL_COLOR", true) == 0)
                {
                    fillColor = StringUtils.ParseColorString(av.Value);
                }
            }
            if (isArea)
            {
                FeatureArea area = new FeatureArea(this);
                    FeatureArea.AreaStyle areaStyle = new FeatureArea.AreaStyle(new UIFactory.Brush(brushStyle, fillColor),
                                                                            new UIFactory.Pen(penStyle, widthInPixels, drawColor));
                    area.SetAreaStyle(areaStyle);
                    // Copies are needed because Load clears and reuses the same point and
                    // attribute buffers for the next record.
                    area.SetPoints(new PolyPoint(aPoints));
                    area.SetAttributeValuePairs(new AttrValueList(aAttrs));
                this.AddArea(area);
            }
            else
            {
                FeatureLine line = new FeatureLine(this);
                    UIFactory.Pen linePen = new UIFactory.Pen(penStyle, widthInPixels, drawColor);
                    line.SetPenStyle(linePen);
                    // Copied for the same reason as the area branch: the caller's buffers are
                    // cleared after this returns.
                    line.SetPoints(new PolyPoint(aPoints));
                    line.SetAttributeValuePairs(new AttrValueList(aAttrs));
                this.AddLine(line);
            }
        }
    }

}
