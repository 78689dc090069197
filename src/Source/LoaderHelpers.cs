/*
 * Reads 16-bit signed, 32-bit unsigned and 64-bit floating values with their bytes reversed before
 * conversion, so on a little-endian host they decode as big-endian. AtEof compares position with
 * stream length.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.ModularInstruments.Core.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source
{
  /// <summary>
  /// This extension of BinaryReader was to fix the incorrect Endian-ness of data within the file.
  /// </summary>
  internal class BinaryReader2 : BinaryReader
  {
    Byte[] a16;

    public BinaryReader2(Stream stream)
      : base(stream)
    {
    }

    public override Int16 ReadInt16()
    {
      // If fewer than two bytes remain, ReadBytes returns a shorter array and BitConverter throws.
      a16 = ReadBytes(2);
      Array.Reverse(a16);
      return BitConverter.ToInt16(a16, 0);
    }

    public override UInt32 ReadUInt32()
    {
      Byte[] array = ReadBytes(4);
      Array.Reverse(array);
      return BitConverter.ToUInt32(array, 0);
    }

    public override Double ReadDouble()
    {
      Byte[] array = ReadBytes(8);
      Array.Reverse(array);
      return BitConverter.ToDouble(array, 0);
    }

    public bool AtEof()
    {
      return BaseStream.Position >= BaseStream.Length;
    }
  }
}
