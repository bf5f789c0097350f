/*
 * Loads and saves a vector overlay packed together with one feature template in a single file. The
 * file holds a 32-byte header of four 64-bit offsets and sizes, then the base overlay data, then
 * the template as XML. Export first writes the base data and the template to temp files so their
 * sizes are known, then writes the header and appends both. Load and ParseNumFeatures read the
 * header and call SetDataOffset before handing off to the base class. Load then copies the
 * template bytes to a temp file, parses them, and registers the first template in the
 * FeatureTemplateMap. mTemplateName ties the overlay to that map entry.
 */
using System;
using System.Text;

namespace WelvaZo.Core
{
public class FeatureTemplateOverlay : TelriRiaOverlay
{
  /// <summary>
  /// The map passed in is kept by reference; Load adds templates to it, and IsFeatureTypeCompatible
  /// looks names up in it.
  /// </summary>
  public FeatureTemplateOverlay(string aFilename, FeatureTemplateMap aFeatureTemplateMap) : base(aFilename)
  {
    exc.Assert(!String.IsNullOrEmpty(aFilename));

    mFeatureTemplateMap = aFeatureTemplateMap;
    exc.Assert(mFeatureTemplateMap != null);
  }

  public string GetTemplateName()
  {
    return mTemplateName;
  }

  /// <summary>
  /// The name is not checked against the map. If it has no template there, IsFeatureTypeCompatible
  /// returns false and Export writes an empty template list.
  /// </summary>
  public void SetTemplateName(string aName)
  {
    mTemplateName = aName;
  }

  /// <summary>
  /// Returns true only when the named template exists and its type matches the feature type (point
  /// to Point, line to Line, area to Area); any other feature type gives false.
  /// </summary>
  public bool IsFeatureTypeCompatible(Feature.FeatureType aFeatureType)
  {
    bool lRes = false;

    FeatureTemplateMap.Template lTemplate = mFeatureTemplateMap.GetTemplate(mTemplateName);
    if (lTemplate != null)
    {
      switch (aFeatureType)
      {
        case Feature.FeatureType.ePoint:
          if (lTemplate.mType == FeatureTemplateMap.TemplateType.Point)
          {
            lRes = true;
          }
          break;

        case Feature.FeatureType.eLine:
          if (lTemplate.mType == FeatureTemplateMap.TemplateType.Line)
          {
            lRes = true;
          }
          break;

        case Feature.FeatureType.eArea:
          if (lTemplate.mType == FeatureTemplateMap.TemplateType.Area)
          {
            lRes = true;
          }
          break;
     }
   }

   return lRes;
  }

  public override bool Load()
  {
    bool lSuccess = false;

    string lFilename = GetFilename();

    // Created before the try so the delete after the catch removes it on both success and failure.
    string lTempNativeFilename = FileSysUtils.CreateTempFile("tmp");

    MemoryMappedFile lImportFile = new MemoryMappedFile();

    try
    {
      if (!lImportFile.OpenReadOnlyFile(lFilename))
      {
        throw new Exception("Failed to open file.");
      }

      //
      // Parse header
      //

      PackedHeader lExportHeader = new PackedHeader();
      // The header always sits at offset 0.
      lExportHeader.Read(lImportFile, 0, PackedHeader.SizeOf());

      //
      // Set up data-offset/size
      //
      ulong lDataOffset = lExportHeader.mBaseDataOffset;

      // The base region runs from its offset to the end of the file, so it includes the template
      // bytes. For example, a 1200-byte file with base offset 32 gives 1168 bytes.
      ulong lDataOffsetFileSize = FileSysUtils.GetFileSize(GetFilename());
      exc.Assert(lDataOffsetFileSize > lExportHeader.mBaseDataOffset);

      ulong lDataSize = lDataOffsetFileSize - lExportHeader.mBaseDataOffset;

      // Must come before base.Load so the base class reads from the base region and not from the
      // header.
      SetDataOffset(lDataOffset, lDataSize);

      //
      // Base class load
      //
      if (!base.Load())
      {
        throw new Exception("Failed to load base class data.\n");
      }

      //
      // Ensure we have a projection set before doing bounds stuff
      //
      // This can happen if bounds are set prior to the base overlay actually
      // loading.
      //
      if (GetNativeProjection() == null)
      {
        // Done after base.Load, which may have set a projection from the file; the bounds check
        // below relies on a projection being present.
        SetNativeProjection(CoordinateTransforms.GlobalProjection);
      }

      //
      // Ensure we have a valid (non-zero) bounds rect
      //
      if (GetNativeBoundingRect().IsEmpty())
      {
        // Falls back to the whole longitude/latitude range.
        SetNativeBoundingRect(new Rectangle2Dd(-180.0, -90.0, 180.0, 90.0));
      }

      //
      // Copy data from predefined offset in export file to temp file
      //
      if (lExportHeader.mTemplateDataOffset > lDataOffsetFileSize ||
          lExportHeader.mTemplateDataSize > lDataOffsetFileSize - lExportHeader.mTemplateDataOffset)
      {
        throw new Exception("Template data lies outside of file.\n");
      }

      if (!ParseExportFileToTempFile(lTempNativeFilename, lImportFile, lExportHeader.mTemplateDataOffset, lExportHeader.mTemplateDataSize))
      {
        throw new Exception("Failed to copy template data to temp file.\n");
      }

      //
      // Parse native temp file to template list
      //

      FeatureTemplateMap.TemplateList lTemplateList = new FeatureTemplateMap.TemplateList();

      if (!FeatureTemplateMap.LoadTemplatesFromXmlFile(lTempNativeFilename, ref lTemplateList))
      {
        throw new Exception("Failed to parse template data.\n");
      }

      // Only the first template is used, and having more than one produces a warning naming it. An
      // empty list leaves mTemplateName unchanged.
      if (lTemplateList.Count > 0)
      {
        FeatureTemplateMap.Template lTemplateToAdd = lTemplateList[0];
        exc.Assert(lTemplateToAdd != null);

        mTemplateName = lTemplateToAdd.mName;

        if (lTemplateList.Count > 1)
        {
          string lMessage = String.Format(Localization.GetString("core_fmt_multiple_templates"), mTemplateName);
          Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), lMessage);
        }

        bool lAddTemplate = true;

        // If the map already has a template with this name, the map's copy is kept and the one
        // read from the file is dropped.
        if (mFeatureTemplateMap.HasTemplate(lTemplateToAdd.mName))
        {
          lAddTemplate = false;
        }

        if (lAddTemplate)
        {
          mFeatureTemplateMap.AddTemplate(lTemplateToAdd);
        }
        else
        {
          lTemplateToAdd = null;
        }
      }

      // Success is whatever CompleteLoad reports; every failure before it is thrown, reported in
      // the catch, and turned into false.
      lSuccess = CompleteLoad();
    }
    catch (Exception e)
    {
      exc.ReportException(e);
    }

    // Runs after the catch, so the file is closed and the temp file deleted whether or not loading
    // succeeded.
    lImportFile.Close();

    FileSysUtils.DeleteFile(lTempNativeFilename);

    return lSuccess;
  }

  public override void Unload()
  {
  }

  /// <summary>
  /// Sets up the same header and data offset as Load but reads no template data; the counting is
  /// done by the base class.
  /// </summary>
  public override bool ParseNumFeatures(ref uint aNumPoints, ref uint aNumLines, ref uint aNumAreas)
  {
    bool lSuccess = false;

    string lFilename = GetFilename();

    MemoryMappedFile lImportFile = new MemoryMappedFile();

    try
    {
      if (!lImportFile.OpenReadOnlyFile(lFilename))
      {
        throw new Exception("Failed to open file.");
      }

      //
      // Parse header
      //

      PackedHeader lExportHeader = new PackedHeader();
      lExportHeader.Read(lImportFile, 0, PackedHeader.SizeOf());

      //
      // Set up data-offset/size
      //

      ulong lDataOffset = lExportHeader.mBaseDataOffset;

      ulong lDataOffsetFileSize = FileSysUtils.GetFileSize(GetFilename());
      exc.Assert(lDataOffsetFileSize > lExportHeader.mBaseDataOffset);

      ulong lDataSize = lDataOffsetFileSize - lExportHeader.mBaseDataOffset;

      SetDataOffset(lDataOffset, lDataSize);

      //
      // Base class call
      //

      lSuccess = base.ParseNumFeatures(ref aNumPoints, ref aNumLines, ref aNumAreas);
    }
    catch (Exception e)
    {
      exc.ReportException(e);
    }

    lImportFile.Close();

    return lSuccess;
  }

  public override void GetMetadata(AttrValueList aMetadata)
  {
    base.GetMetadata(aMetadata);

    // Appended after the base entries, so TEMPLATE_NAME comes last.
    aMetadata.Add(new AttrValue("TEMPLATE_NAME", mTemplateName));
  }

  public override bool IsEmpty()
  {
    // Always false, even when no template name was loaded.
    return false;
  }

  public override bool IsFeatureTemplateOverlay()
  {
    return true;
  }

  //////////////////////////////////////////////////////////////////////

  public static bool Export(FeatureTemplateOverlay aOverlay, string aFilename, Rectangle2Dd aExportBounds, double aSimpThresh, ExportFlags aExportFlags, string aDescOverride, FeatureTemplateMap aFeatureTemplateMap)
  {
    // The overlay is exported on its own as a one-item list. Both parts go through temp files
    // because the header needs their sizes before any part is written.
    exc.Assert(aOverlay != null);
    exc.Assert(aFeatureTemplateMap != null);

    bool lSuccess = false;

    string lTempExportFilename = FileSysUtils.CreateTempFile("tmp");
    string lTempNativeFilename = FileSysUtils.CreateTempFile("tmp");

    try
    {
      //
      // Export base class data to temp export file
      //

      VectorOverlayList lOverlayList = new VectorOverlayList();
      lOverlayList.Add(aOverlay);

      if (!TelriRiaOverlay.Export(lOverlayList, lTempExportFilename, aExportBounds, aSimpThresh, aExportFlags, aDescOverride))
      {
        throw new Exception("Failed to write base class data to temp file.\n");
      }

      // The base size is the size of the whole temp file, which the copy below relies on.
      ulong lBaseDataSize = FileSysUtils.GetFileSize(lTempExportFilename);

      //
      // Save feature template to native (xml) file
      //

      FeatureTemplateMap.TemplateList lTemplateList = new FeatureTemplateMap.TemplateList();

      FeatureTemplateMap.Template lFeatureTemplate = aFeatureTemplateMap.GetTemplate(aOverlay.GetTemplateName());
      // If no template is found, the list stays empty and an XML file is still written and packed.
      if (lFeatureTemplate != null)
      {
        lTemplateList.Add(lFeatureTemplate);
      }

      if (!FeatureTemplateMap.SaveTemplatesToXmlFile(lTempNativeFilename, lTemplateList))
      {
        throw new InvalidOperationException("Failed to write template data to temp file.\n");
      }

      ulong lFeatureTemplateDataSize = FileSysUtils.GetFileSize(lTempNativeFilename);

      //
      // Append temp data to actual export file
      //

      BufferedFile lExportFile = new BufferedFile();
      if (!lExportFile.Open(aFilename))
      {
        throw new Exception("Failed to open export file.\n");
      }

      //
      // Export pack'd header
      //

      PackedHeader lExportHeader = new PackedHeader();

      // Layout example: base at 32 with size 1000 puts the template at 1032; a template size of
      // 300 gives a 1332-byte file.
      lExportHeader.mBaseDataOffset = PackedHeader.SizeOf();

      lExportHeader.mBaseDataSize = lBaseDataSize;

      lExportHeader.mTemplateDataOffset = lExportHeader.mBaseDataOffset + lExportHeader.mBaseDataSize;

      lExportHeader.mTemplateDataSize = lFeatureTemplateDataSize;

      // The header goes first, then the base data, then the template. The offsets above assume
      // exactly this order with nothing in between.
      lExportHeader.Write(lExportFile);

      //
      // Base data
      //
      if (!CopyTempFileToExportFile(lTempExportFilename, lExportFile, lBaseDataSize))
      {
        throw new Exception("Failed to copy base class data from temp file.\n");
      }

      //
      // Template data
      //
      if (!CopyTempFileToExportFile(lTempNativeFilename, lExportFile, lFeatureTemplateDataSize))
      {
        throw new Exception("Failed to copy template data from temp file.\n");
      }

      lExportFile.Close();

      lSuccess = true;
    }
    catch (Exception e)
    {
      exc.ReportException(e);
    }

    // Both temp files are deleted on success and on failure.
    FileSysUtils.DeleteFile(lTempExportFilename);
    FileSysUtils.DeleteFile(lTempNativeFilename);

    return lSuccess;
  }

  //////////////////////////////////////////////////////////////////////

  private class PackedHeader
  {
    public ulong mBaseDataOffset;
    public ulong mBaseDataSize;

    public ulong mTemplateDataOffset;
    public ulong mTemplateDataSize;

    public void Read(MemoryMappedFile aFile, long aOffset, uint aSize)
    {
      exc.Assert(aSize == SizeOf());

      // Each Read returns the number of bytes it consumed, which moves the offset to the next
      // field.
      aOffset += aFile.Read(aOffset, ref mBaseDataOffset);
      aOffset += aFile.Read(aOffset, ref mBaseDataSize);

      aOffset += aFile.Read(aOffset, ref mTemplateDataOffset);
      aOffset += aFile.Read(aOffset, ref mTemplateDataSize);
    }

    public void Write(BufferedFile aFile)
    {
      aFile.Write(mBaseDataOffset);
      aFile.Write(mBaseDataSize);

      aFile.Write(mTemplateDataOffset);
      aFile.Write(mTemplateDataSize);
    }

    public static uint SizeOf()
    {
      // Four 8-byte fields give 32 bytes, and the base data starts right after them.
      return 32;
    }
  }

  //////////////////////////////////////////////////////////////////////

  private static bool CopyTempFileToExportFile(string aTempFilename, BufferedFile aExportFile, ulong aSize)
  {
    MemoryMappedFile lTempFile = new MemoryMappedFile();
    if (!lTempFile.OpenReadOnlyFile(aTempFilename))
    {
      return false;
    }

    try
    {
      uint lLengthToCopy = 4 * 1024;
      byte[] lBuffer = new byte[lLengthToCopy];

      uint lRemainingBytes = (uint)aSize;
      long lCopyOffset = 0;

      while (lRemainingBytes != 0)
      {
        if (lRemainingBytes < lLengthToCopy)
        {
          lLengthToCopy = lRemainingBytes;

          // Write sends the whole array, so the last chunk needs a buffer of exactly the remaining
          // length.
          lBuffer = new byte[lLengthToCopy];
        }

        lCopyOffset += lTempFile.Read(lCopyOffset, ref lBuffer, lLengthToCopy);

        aExportFile.Write(lBuffer);

        lRemainingBytes -= lLengthToCopy;
      }
    }
    catch (Exception e)
    {
      exc.ReportException(e);
      return false;
    }
    finally
    {
      // Closes the temp file on both the normal and the exception path.
      lTempFile.Close();
    }

    return true;
  }

  //////////////////////////////////////////////////////////////////////

  private static bool ParseExportFileToTempFile(string aTempFilename, MemoryMappedFile aImportFile, ulong aOffset, ulong aSize)
  {
    // The read offset is held as an int, so the region must end at or before int.MaxValue. The
    // subtraction form avoids overflow when adding aOffset and aSize.
    if (aOffset > int.MaxValue || aSize > (ulong)int.MaxValue - aOffset)
    {
      return false;
    }

    BufferedFile lTempFile = new BufferedFile();
    if (!lTempFile.Open(aTempFilename))
    {
      return false;
    }

    try
    {
      uint lLengthToCopy = 4 * 1024;
      byte[] lBuffer = new byte[lLengthToCopy];

      uint lRemainingBytes = (uint)aSize;
      int lCopyOffset = (int)aOffset;

      while (lRemainingBytes != 0)
      {
        if (lRemainingBytes < lLengthToCopy)
        {
          lLengthToCopy = lRemainingBytes;

          lBuffer = new byte[lLengthToCopy];
        }

        aImportFile.Read(lCopyOffset, ref lBuffer, lLengthToCopy);
        // Moves forward by the chunk length, not by a value returned from Read.
        lCopyOffset += (int)lLengthToCopy;

        lTempFile.Write(lBuffer);

        lRemainingBytes -= lLengthToCopy;
      }
    }
    catch (Exception e)
    {
      exc.ReportException(e);
      return false;
    }

    lTempFile.Close();

    return true;
  }

  //////////////////////////////////////////////////////////////////////

  private FeatureTemplateMap  mFeatureTemplateMap;

  //////////////////////////////////////////////////////////////////////

  private string              mTemplateName;
}
}
