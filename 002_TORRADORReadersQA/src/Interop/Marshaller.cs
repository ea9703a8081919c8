/*
 * Converts between managed values and raw native memory for the interop layer. Outbound, strings
 * become pinned NUL-terminated byte arrays whose addresses go to native calls, and the handles are
 * released afterwards with FreeGCHandles. Inbound, pointer-and-length pairs returned by calls such
 * as BM_GetData become strings, numbers, arrays, bitmaps or structs. The scalar and array readers
 * return a default (empty string, 0, false or null) when the pointer is zero or the length is not
 * positive. The struct readers do no such check.
 */
namespace TORRADOR.Readers.QA.Interop
{
  using System;
  using System.IO;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Runtime.InteropServices;
  using System.Text;
  using TORRADOR.Readers.QA;
  using TORRADOR.Readers.QA.FullPage;

  /** @cond Internal */

  // This is an internal class used for interfacing with the c API.
  internal sealed class Marshaller
  {
    // MARSHALLER FUNCTIONS:

    #region GCHandle functions
    internal static GCHandle CreatePinnedAnsiString(string aValue)
    {
      // A default GCHandle is unallocated, so a null string gives a handle that
      // GetAddressOfPinnedObject turns into IntPtr.Zero and FreeGCHandles skips.
      GCHandle handle = new GCHandle();
      if (aValue != null)
      {
        // Pinning keeps the array at a fixed address while native code reads it; the caller must
        // later free the handle, or the array stays pinned.
        handle = GCHandle.Alloc(Marshaller.StringToAnsi(aValue), GCHandleType.Pinned);
      }
      return handle;
    }

    internal static IntPtr GetAddressOfPinnedObject(GCHandle aHandle)
    {
      IntPtr ptr = System.IntPtr.Zero;
      if (aHandle.IsAllocated)
      {
        ptr = aHandle.AddrOfPinnedObject();
      }
      return ptr;
    }

    /// <summary>
    /// A null argument throws, which is why CreatePinnedAnsiString checks for null first.
    /// </summary>
    internal static byte[] StringToAnsi(string aOriginal)
    {
      byte[] strBytes = new byte[aOriginal.Length + 1];
      for (int i = 0; i < aOriginal.Length; i++)
      {
        // Each UTF-16 char is truncated to its low byte in the default unchecked context: 'é'
        // (U+00E9) gives 0xE9, but '€' (U+20AC) gives 0xAC.
        strBytes[i] = (byte)aOriginal[i];
      }
      // The extra slot holds the C string terminator, so "AB" becomes {0x41, 0x42, 0x00}.
      strBytes[aOriginal.Length] = 0;
      return strBytes;
    }

    internal static void FreeGCHandles(params GCHandle[] aHandles) 
    {
        // A null array or unallocated entries are tolerated, so handles made from null strings can
        // be passed along with the rest.
        if (aHandles != null && aHandles.Length > 0)
        {
            foreach (GCHandle handle in aHandles)
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }
      
    }
    #endregion

    #region Unmanaged to Managed Conversions

    /// <summary>
    /// ASCIIEncoding turns bytes above 0x7F into '?', and the text is cut at the first NUL, so the
    /// 5 bytes "AB\0CD" give "AB".
    /// </summary>
    internal static string PtrToAsciiString(IntPtr aDataPtr, int aDataLength)
    {
      string str = string.Empty;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        byte[] strBytes = Marshaller.PtrToByteArray(aDataPtr, aDataLength);
        str = new ASCIIEncoding().GetString(strBytes);
        int nEnd = str.IndexOf((char)0);
        if (nEnd >= 0)
        {
          str = str.Substring(0, nEnd);
        }
      }
      return str;
    }

    internal static string PtrToUnicodeString(IntPtr aDataPtr, int aDataLength)
    {
      string str = string.Empty;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        byte[] strBytes = Marshaller.PtrToByteArray(aDataPtr, aDataLength);
        // UnicodeEncoding reads UTF-16 little-endian and aDataLength counts bytes, so 4 bytes
        // yield 2 characters.
        str = new UnicodeEncoding().GetString(strBytes);
        int nEnd = str.IndexOf((char)0);
        if (nEnd >= 0)
        {
          str = str.Substring(0, nEnd);
        }
      }
      return str;
    }

    internal static int PtrToInt32(IntPtr aDataPtr, int aDataLength)
    {
      int intVal = 0;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        // Four bytes are always read; aDataLength is only checked for being positive, not for
        // being at least 4.
        intVal = Marshal.ReadInt32(aDataPtr);
      }
      return intVal;
    }

    internal static float PtrToFloat(IntPtr aDataPtr, int aDataLength)
    {
      float fVal = 0.0f;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        
        float[] heldvalue = new float[1];
        // Copies one 4-byte float from the pointer into a one-element array.
        Marshal.Copy(aDataPtr, heldvalue, 0, 1);
        fVal = heldvalue[0];
      }
      return fVal;
    }

    internal static Bitmap PtrToBitmap(IntPtr aDataPtr, int aDataLength)
    {
      Bitmap myBmp = null;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        // Copies the native bytes into a managed array first, so the byte[] overload never touches
        // native memory.
        myBmp = Marshaller.PtrToBitmap(PtrToByteArray(aDataPtr, aDataLength), aDataLength);
      }
      return myBmp;
    }

    internal static Bitmap PtrToBitmap(byte[] aManagedData, int aDataLength)
    {
      Bitmap retBitmap = null;
      Bitmap originalBitmap = null;
      Stream byteArrayInputStream = null;

      try
      {
        // A null array throws here, and the catch below turns that into a null result.
        if (aManagedData.Length > 0)
        {
          byteArrayInputStream = new MemoryStream();
          // aDataLength must not exceed the array length; otherwise Write throws and the catch
          // returns null.
          byteArrayInputStream.Write(aManagedData, 0, aDataLength);
          // The stream is rewound so the Bitmap decoder reads from the first byte.
          byteArrayInputStream.Seek(0, SeekOrigin.Begin);

          originalBitmap = new Bitmap(byteArrayInputStream);

          // GDI+ needs the source stream to stay open for the life of a Bitmap built on it.
          // Copying the pixels into a fresh bitmap of the same size and format lets the stream and
          // the decoded original be released in finally.
          retBitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height, originalBitmap.PixelFormat);
          // Mono's libgdiplus reports 0 dpi for every BMP, which SetResolution rejects; such a
          // bitmap keeps the default resolution.
          if (originalBitmap.HorizontalResolution > 0)
          {
            retBitmap.SetResolution(originalBitmap.HorizontalResolution, originalBitmap.VerticalResolution);
          }

          // Graphics.FromImage throws on indexed pixel formats, so 8-bit images are copied as raw
          // bytes through LockBits instead of being drawn.
          if (originalBitmap.PixelFormat == PixelFormat.Format8bppIndexed)
          {
            retBitmap.Palette = originalBitmap.Palette; //Make sure grayscale images retain colour palette so they are correctly displayed!

            BitmapData bmpDataOriginal = originalBitmap.LockBits(new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height), ImageLockMode.ReadOnly, originalBitmap.PixelFormat);
            BitmapData bmpDataRet = retBitmap.LockBits(new Rectangle(0, 0, retBitmap.Width, retBitmap.Height), ImageLockMode.ReadWrite, retBitmap.PixelFormat);

            // Both bitmaps share width and format and therefore stride. For example, width 101
            // gives a stride of 104, rounded up to 4 bytes, and height 50 gives 5200 bytes.
            int numBytes = bmpDataOriginal.Stride * bmpDataOriginal.Height;
            byte[] rgbValues = new byte[numBytes];
            System.Runtime.InteropServices.Marshal.Copy(bmpDataOriginal.Scan0, rgbValues, 0, numBytes);
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, bmpDataRet.Scan0, numBytes);
            originalBitmap.UnlockBits(bmpDataOriginal);
            retBitmap.UnlockBits(bmpDataRet);
          }
          else if (originalBitmap.PixelFormat == PixelFormat.Format24bppRgb)
          {
            // A 24-bit RGB image is not indexed, so it can simply be drawn onto the new bitmap.
            Graphics gr = Graphics.FromImage(retBitmap);
            gr.DrawImage(originalBitmap, 0, 0);
            gr.Dispose();
          }
          else
          {
            throw new Exception("Unhandled image format " + originalBitmap.PixelFormat.ToString());
          }
        }
      }
      catch (Exception)
      {
        // The blank or partly copied bitmap is not the decoded image, so null is returned.
        if (retBitmap != null)
        {
          retBitmap.Dispose();
          retBitmap = null;
        }
      }
      finally
      {
        //free up the resources
        if (originalBitmap != null)
        {
          originalBitmap.Dispose();
        }

        if (byteArrayInputStream != null)
        {
          byteArrayInputStream.Close();
        }
      }


      return retBitmap;
    }

    internal static byte PtrToByte(IntPtr aDataPtr, int aDataLength)
    {
      byte byteVal = 0;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        byteVal = Marshal.ReadByte(aDataPtr);
      }
      return byteVal;
    }

    /// <summary>
    /// Returns null rather than an empty array for a zero pointer or non-positive length.
    /// </summary>
    internal static byte[] PtrToByteArray(IntPtr aDataPtr, int aDataLength)
    {
      byte[] byteArray = null;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        byteArray = new byte[aDataLength];
        Marshal.Copy(aDataPtr, byteArray, 0, aDataLength);
      }
      return byteArray;
    }

    internal static int[] PtrToIntArray(IntPtr aDataPtr, int aDataLength)
      {
      int[] intArray = null;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        // Here aDataLength counts ints, not bytes, so 200 elements copy 800 bytes.
        intArray = new int[aDataLength];
        Marshal.Copy(aDataPtr, intArray, 0, aDataLength);
      }
      return intArray;
    }

    internal static char[] PtrToCharArray(IntPtr aDataPtr, int aDataLength)
    {
      char[] charArray = null;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        // Marshal.Copy into a char[] reads 2-byte chars, so 200 elements copy 400 bytes.
        charArray = new char[aDataLength];
        Marshal.Copy(aDataPtr, charArray, 0, aDataLength);
      }
      return charArray;
    }

    internal static StringBuilder PtrToAsciiStringBuilder(IntPtr aDataPtr, int aDataLength)
    {
      StringBuilder strbrString = null;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        string asciiString = PtrToAsciiString(aDataPtr, aDataLength);
        // Surrounding whitespace is dropped and the capacity is set to aDataLength, so " AB \0" of
        // length 5 becomes "AB" with capacity 5.
        asciiString = asciiString.Trim();
        strbrString = new StringBuilder(asciiString, 0, asciiString.Length, aDataLength);
      }
      return strbrString;
    }

    internal static ValidationCode PtrToValidationCode(IntPtr aDataPtr, int aDataLength)
    {
      // The raw int is cast with no range check, so unknown native values pass through, and a zero
      // pointer yields enum value 0.
      return (ValidationCode)PtrToInt32(aDataPtr, aDataLength);
    }

    internal static TriState PtrToTriState(IntPtr aDataPtr, int aDataLength)
    {
      return (TriState)PtrToInt32(aDataPtr, aDataLength);
    }

    internal static bool PtrToBool(IntPtr aDataPtr, int aDataLength)
    {
      bool boolVal = false;
      if ((aDataPtr != System.IntPtr.Zero) && (aDataLength > 0))
      {
        // Reads one byte; any non-zero value gives true.
        boolVal = Convert.ToBoolean(Marshal.ReadByte(aDataPtr));
      }
      return boolVal;
    }

    internal static FullPage.MRZCodelineData PtrToCodelineDataInt(IntPtr aDataPtr, int aDataLength)
    {
      MRZCodelineData cd = (MRZCodelineData)Marshal.PtrToStructure(aDataPtr, typeof(MRZCodelineData));
      FullPage.MRZCodelineData ret = new FullPage.MRZCodelineData();
      ret.puCodelineNum = cd.puCodelineNum;
      // puData in the native record is itself a pointer, followed here to read a single int.
      ret.puData = Marshaller.PtrToInt32(cd.puData, sizeof(int));
      return ret;
    }

    internal static FullPage.MRZCodelineData PtrToCodelineDataFloat(IntPtr aDataPtr, int aDataLength)
    {
      MRZCodelineData cd = (MRZCodelineData)Marshal.PtrToStructure(aDataPtr, typeof(MRZCodelineData));
      FullPage.MRZCodelineData ret = new FullPage.MRZCodelineData();
      ret.puCodelineNum = cd.puCodelineNum;
      ret.puData = Marshaller.PtrToFloat(cd.puData, sizeof(float));
      return ret;
    }

    internal static FullPage.MRZCodelineData PtrToCodelineDataIntArray(IntPtr aDataPtr, int aDataLength)
    {
      MRZCodelineData cd = (MRZCodelineData)Marshal.PtrToStructure(aDataPtr, typeof(MRZCodelineData));
      FullPage.MRZCodelineData ret = new FullPage.MRZCodelineData();
      ret.puCodelineNum = cd.puCodelineNum;
      // Always reads Constants.MAX_CODELINE_LENGTH (200) ints from puData, whatever the actual
      // codeline length.
      ret.puData = Marshaller.PtrToIntArray(cd.puData, Constants.MAX_CODELINE_LENGTH);
      return ret;
    }

    internal static FullPage.MRZCodelineData PtrToCodelineDataCharArray(IntPtr aDataPtr, int aDataLength)
    {
      MRZCodelineData cd = (MRZCodelineData)Marshal.PtrToStructure(aDataPtr, typeof(MRZCodelineData));
      FullPage.MRZCodelineData ret = new FullPage.MRZCodelineData();
      ret.puCodelineNum = cd.puCodelineNum;
      // Reads 200 two-byte chars, that is 400 bytes, from puData.
      ret.puData = Marshaller.PtrToCharArray(cd.puData, Constants.MAX_CODELINE_LENGTH);
      return ret;
    }

    internal static TestResult PtrToTestResult(IntPtr aDataPtr, int aDataLength)
      {
      // No null pointer check; the native struct layout must match TestResult field for field.
      // Mono's PtrToStructure cannot convert BStr fields, so each field is read at its offset.
      TestResult ret = new TestResult();
      ret.puTestID = (TestID)Marshal.ReadInt32(aDataPtr, (int)Marshal.OffsetOf(typeof(TestResult), "puTestID"));
      ret.puTestGroupName = PtrToBStrField(aDataPtr, typeof(TestResult), "puTestGroupName");
      ret.puName = PtrToBStrField(aDataPtr, typeof(TestResult), "puName");
      ret.puResult = (Result)Marshal.ReadInt32(aDataPtr, (int)Marshal.OffsetOf(typeof(TestResult), "puResult"));
      return ret;
    }

    internal static TravelDocType PtrToQATravelDocType(IntPtr aDataPtr, int aDataLength)
    {
      TravelDocType ret = new TravelDocType();
      // Uses the same offset-by-offset reading as PtrToTestResult, so TravelDocType's field order
      // must match the native record.
      ret.puID = Marshal.ReadInt32(aDataPtr, (int)Marshal.OffsetOf(typeof(TravelDocType), "puID"));
      ret.puDocName = PtrToBStrField(aDataPtr, typeof(TravelDocType), "puDocName");
      return ret;
    }

    private static string PtrToBStrField(IntPtr aDataPtr, Type aType, string aField)
    {
      // Reads the pointer-sized value at the field's offset and decodes it as a length-prefixed
      // UTF-16 BSTR; the BSTR is not freed here.
      return Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(aDataPtr, (int)Marshal.OffsetOf(aType, aField)));
    }

    internal static CodelineTestResult PtrToQACodelineResult(IntPtr aDataPtr, int aDataLength)
    {
      // Unlike TestResult and TravelDocType, this struct has no string fields, so it is converted
      // in one PtrToStructure call that relies on CodelineTestResult's layout matching the native
      // record.
      return (CodelineTestResult)Marshal.PtrToStructure(aDataPtr, typeof(CodelineTestResult));
    }

    internal static DecodedDG1Data PtrToDG1Data(IntPtr aDataPtr, int aDataLength)
    {
      return (DecodedDG1Data)Marshal.PtrToStructure(aDataPtr, typeof(DecodedDG1Data));
    }
    #endregion
  }
  
  /** @endcond */

}
