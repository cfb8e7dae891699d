/*
 * Converts between streams and fixed-size binary records, either reflected classes or marshalled
 * structs. A class marked with BinaryLayoutAttribute declares its record Size, and each member
 * carrying BinaryFieldAttribute sits at its Offset inside the record; strings also need
 * BinaryStringAttribute and arrays BinaryArrayAttribute. Every public class entry point first runs
 * CheckAttributes, which throws on a missing attribute or on a member that would run past Size.
 * The private ReadClass and WriteClass then rely on those checks and recurse into nested records
 * at the parent offset plus the member Offset. The struct methods copy Marshal.SizeOf(T) bytes per
 * value through pinned memory.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Ralvidor.CommonData.BinarySerialization
{
    public static class BinarySerializer
    {
        /// <summary>
        /// Format strings for the exceptions thrown below; as each needs, the placeholders take the
        /// member name, the class full name and the record size.
        /// </summary>
        private const string FIELD_OVERFLOW = "Член \"{0}\" класса \"{1}\" выходит за пределы указанного размера в {2} байт.";

        private const string FIELD_ATTRIBUTE_OFFSET_NEG = "Свойство \"Offset\" атрибута \"FieldAttribute\" члена \"{0}\" класса \"{1}\" должно быть неотрицательным числом.";

        private const string LAYOUT_ATTRIBUTE_NOT_FOUND = "Класс \"{0}\" должен быть помечен атрибутом \"LayoutAttribute\".";

        private const string LAYOUT_ATTRIBUTE_SIZE_NEG = "Свойство \"Size\" атрибута \"LayoutAttribute\" класса \"{0}\" должно быть положительным числом.";

        private const string STRING_ATTRIBUTE_NOT_FOUND = "Член \"{0}\" класса \"{1}\" должно быть помечено атрибутом \"StringAttribute\".";

        private const string STRING_ATTRIBUTE_MAXLENGTH_NEG = "Свойство \"MaxLength\" атрибута \"StringAttribute\" члена \"{0}\" класса \"{1}\" должно быть положительным числом.";

        private const string ARRAY_ATTRIBUTE_NOT_FOUND = "Член \"{0}\" класса \"{1}\" должно быть помечено атрибутом \"ArrayAttribute\".";

        private const string ARRAY_ATTRIBUTE_LENGTH_NEG = "Свойство \"Length\" атрибута \"ArrayAttribute\" члена \"{0}\" класса \"{1}\" должно быть положительным числом.";

        private const string STREAM_TOO_SHORT = "Из потока было прочитано меньше байтов, чем ожидалось.";

        /// <summary>
        /// Validates a record type before any bytes are touched, recursing into every nested record
        /// type and record-array element type. Members without BinaryFieldAttribute are ignored.
        /// Only each member's own end is bounded by Size, so two members may share bytes. Example:
        /// with Size 16, an int at Offset 12 ends at 16 and passes, while Offset 13 ends at 17 and
        /// throws.
        /// </summary>
        private static void CheckAttributes(Type type)
        {
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(type, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;
            if (attrLayout == null)
                throw new Exception(string.Format(LAYOUT_ATTRIBUTE_NOT_FOUND, type.FullName));
            if (attrLayout.Size <= 0)
                throw new Exception(string.Format(LAYOUT_ATTRIBUTE_SIZE_NEG, type.FullName));

            // Instance fields and properties of any visibility are considered; static members are
            // never serialized.
            foreach (MemberInfo mi in (from x in type.GetMembers(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) where x.MemberType == MemberTypes.Field || x.MemberType == MemberTypes.Property select x).ToArray())
            {
                BinaryFieldAttribute attrFld = Attribute.GetCustomAttribute(mi, typeof(BinaryFieldAttribute)) as BinaryFieldAttribute;
                BinaryStringAttribute attrStr = Attribute.GetCustomAttribute(mi, typeof(BinaryStringAttribute)) as BinaryStringAttribute;
                BinaryArrayAttribute attrArr = Attribute.GetCustomAttribute(mi, typeof(BinaryArrayAttribute)) as BinaryArrayAttribute;

                if (attrFld != null)
                {
                    Type mtype = null;
                    if (mi.MemberType == MemberTypes.Field)
                        mtype = (mi as FieldInfo).FieldType;
                    if (mi.MemberType == MemberTypes.Property)
                        mtype = (mi as PropertyInfo).PropertyType;
                    
                    if (attrFld.Offset < 0)
                        throw new Exception(string.Format(FIELD_ATTRIBUTE_OFFSET_NEG, mi.Name, type.FullName));

                    // Value types occupy Marshal.SizeOf bytes, the same count that ReadStruct and
                    // WriteStruct move.
                    if (mtype.IsValueType)
                    {
                        if (attrFld.Offset + Marshal.SizeOf(mtype) > attrLayout.Size)
                            throw new Exception(string.Format(FIELD_OVERFLOW, mi.Name, type.FullName, attrLayout.Size));
                    }
                    else if (mtype == typeof(string))
                    {
                        if (attrStr == null)
                            throw new Exception(string.Format(STRING_ATTRIBUTE_NOT_FOUND, mi.Name, type.FullName));

                        if (attrStr.MaxLength <= 0)
                            throw new Exception(string.Format(STRING_ATTRIBUTE_MAXLENGTH_NEG, mi.Name, type.FullName));

                        if (attrFld.Offset + attrStr.MaxLength > attrLayout.Size)
                            throw new Exception(string.Format(FIELD_OVERFLOW, mi.Name, type.FullName, attrLayout.Size));
                    }
                    else if (mtype.IsArray)
                    {
                        if (attrArr == null)
                            throw new Exception(string.Format(ARRAY_ATTRIBUTE_NOT_FOUND, mi.Name, type.FullName));

                        if (attrArr.Length <= 0)
                            throw new Exception(string.Format(ARRAY_ATTRIBUTE_LENGTH_NEG, mi.Name, type.FullName));

                        Type etype = mtype.GetElementType();
                        if (etype.IsValueType)
                        {
                            // An array takes Length consecutive slots; 4 ints at Offset 8 end at 8
                            // + 4 * 4 = 24.
                            if (attrFld.Offset + Marshal.SizeOf(etype) * attrArr.Length > attrLayout.Size)
                                throw new Exception(string.Format(FIELD_OVERFLOW, mi.Name, type.FullName, attrLayout.Size));
                        }
                        else if (etype == typeof(string))
                        {
                            if (attrStr == null)
                                throw new Exception(string.Format(STRING_ATTRIBUTE_NOT_FOUND, mi.Name, type.FullName));

                            if (attrStr.MaxLength <= 0)
                                throw new Exception(string.Format(STRING_ATTRIBUTE_MAXLENGTH_NEG, mi.Name, type.FullName));

                            // Each string slot is MaxLength bytes, so 3 strings of 10 bytes at
                            // Offset 4 end at 34.
                            if (attrFld.Offset + attrStr.MaxLength * attrArr.Length > attrLayout.Size)
                                throw new Exception(string.Format(FIELD_OVERFLOW, mi.Name, type.FullName, attrLayout.Size));
                        }
                        else
                        {
                            // Checked first, so the nested layout attribute read on the next line
                            // is known to exist and to have a positive Size.
                            CheckAttributes(etype);
                            BinaryLayoutAttribute _attrLayout = Attribute.GetCustomAttribute(etype, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;
                            
                            if (attrFld.Offset + _attrLayout.Size * attrArr.Length > attrLayout.Size)
                                throw new Exception(string.Format(FIELD_OVERFLOW, mi.Name, type.FullName, attrLayout.Size));
                        }
                    }
                    else
                    {
                        // Any other reference type is treated as a nested record with its own
                        // layout and is validated the same way.
                        CheckAttributes(mtype);
                        BinaryLayoutAttribute _attrLayout = Attribute.GetCustomAttribute(mtype, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;

                        if (attrFld.Offset + _attrLayout.Size > attrLayout.Size)
                            throw new Exception(string.Format(FIELD_OVERFLOW, mi.Name, type.FullName, attrLayout.Size));
                    }
                }
            }
        }

        /// <summary>
        /// A string field is a run of maxLength bytes closed by the first endByte. If no endByte
        /// occurs in the run, the string fills the whole run.
        /// </summary>
        private static string ReadString(byte[] data, int offset, int maxLength, bool nullable, Encoding enc, byte endByte)
        {
            int strLength = maxLength;
            // Only the maxLength bytes from offset are scanned. Example: a terminator at offset +
            // 3 gives strLength 3, and just those 3 bytes are decoded.
            for (int i = offset; i < offset + maxLength; i++)
                if (data[i] == endByte)
                {
                    strLength = i - offset;
                    break;
                }

            // A terminator in the first byte gives an empty or null string.
            if (strLength == 0)
            {
                // Nullable comes from BinaryStringAttribute; since WriteString fills a null
                // string's field with the same terminator byte, a null can round-trip.
                if (nullable)
                    return null;
                else
                    return "";
            }

            return enc.GetString(data, offset, strLength);
        }

        /// <summary>
        /// Builds the object through its public parameterless constructor and fills each attributed
        /// member from data at offset plus the member Offset. attrStr and attrArr are used without
        /// null checks, so this must run only on types that CheckAttributes has accepted.
        /// </summary>
        private static object ReadClass(Type type, byte[] data, int offset, Encoding enc)
        {
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(type, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;
            object obj = type.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });

            foreach (MemberInfo mi in (from x in type.GetMembers(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) where x.MemberType == MemberTypes.Field || x.MemberType == MemberTypes.Property select x).ToArray())
            {
                BinaryFieldAttribute attrFld = Attribute.GetCustomAttribute(mi, typeof(BinaryFieldAttribute)) as BinaryFieldAttribute;
                BinaryStringAttribute attrStr = Attribute.GetCustomAttribute(mi, typeof(BinaryStringAttribute)) as BinaryStringAttribute;
                BinaryArrayAttribute attrArr = Attribute.GetCustomAttribute(mi, typeof(BinaryArrayAttribute)) as BinaryArrayAttribute;

                if (attrFld != null)
                {
                    Type mtype = null;
                    if (mi.MemberType == MemberTypes.Field)
                        mtype =  (mi as FieldInfo).FieldType;
                    if (mi.MemberType == MemberTypes.Property)
                        mtype = (mi as PropertyInfo).PropertyType;

                    object val = null;

                    if (mtype.IsValueType)
                    {
                        val = ReadStruct(mtype, data, offset + attrFld.Offset);
                    }
                    else if (mtype == typeof(string))
                    {
                        val = ReadString(data, offset + attrFld.Offset, attrStr.MaxLength, attrStr.Nullable, enc, attrStr.LastBytes);
                    }
                    else if (mtype.IsArray)
                    {
                        Type etype = mtype.GetElementType();
                        // The array always gets exactly Length entries, whatever was written.
                        Array a = Array.CreateInstance(etype, attrArr.Length);
                        if (etype.IsValueType)
                        {
                            int el_size = Marshal.SizeOf(etype);
                            for (int n = 0; n < attrArr.Length; n++)
                                a.SetValue(ReadStruct(etype, data, offset + attrFld.Offset + el_size * n), n);
                        }
                        else if (etype == typeof(string))
                        {
                            for (int n = 0; n < attrArr.Length; n++)
                                a.SetValue(ReadString(data, offset + attrFld.Offset + attrStr.MaxLength * n, attrStr.MaxLength, attrStr.Nullable, enc, attrStr.LastBytes), n);
                        }
                        else
                        {
                            // Nested records in an array lie back to back, each taking the nested
                            // type's Size.
                            BinaryLayoutAttribute _attrLayout = Attribute.GetCustomAttribute(etype, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;
                            for (int n = 0; n < attrArr.Length; n++)
                                a.SetValue(ReadClass(etype, data, offset + attrFld.Offset + _attrLayout.Size * n, enc), n);
                        }
                        val = a;
                    }
                    else
                    {
                        val = ReadClass(mtype, data, offset + attrFld.Offset, enc);
                    }

                    // A property is filled through its setter, so an attributed property needs
                    // one.
                    if (mi.MemberType == MemberTypes.Field)
                        (mi as FieldInfo).SetValue(obj, val);
                    if (mi.MemberType == MemberTypes.Property)
                        (mi as PropertyInfo).SetValue(obj, val, null);
                }
            }

            return obj;
        }

        public static T ReadClass<T>(this Stream s) where T : class, new()
        {
            // Strings are decoded with Encoding.Default.
            return ReadClass<T>(s, Encoding.Default);
        }
        /// <summary>
        /// Reads exactly one record of Size bytes, also from a stream that returns it in parts; a
        /// stream that ends first raises the error.
        /// </summary>
        public static T ReadClass<T>(this Stream s, Encoding enc) where T : class, new()
        {
            // Validation runs on every call, before anything is read from the stream.
            CheckAttributes(typeof(T));
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(typeof(T), typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;

            byte[] data = new byte[attrLayout.Size];
            ReadExactly(s, data);
            
            return ReadClass(typeof(T), data, 0, enc) as T;
        }

        public static T[] ReadClasses<T>(this Stream s, int count) where T : class, new()
        {
            return ReadClasses<T>(s, count, Encoding.Default);
        }
        /// <summary>
        /// Reads count records at once; record i starts at byte i * Size. A count of 0 returns an
        /// empty array.
        /// </summary>
        public static T[] ReadClasses<T>(this Stream s, int count, Encoding enc) where T : class, new()
        {
            CheckAttributes(typeof(T));
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(typeof(T), typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;

            // Example: Size 32 and count 3 read 96 bytes in one pass, and record 2 starts at byte
            // 64.
            byte[] data = new byte[attrLayout.Size * count];
            ReadExactly(s, data);

            var ret = new T[count];
            for (int i = 0; i < count; ++i)
                ret[i] = ReadClass(typeof(T), data, i * attrLayout.Size, enc) as T;

            return ret;
        }

        /// <summary>
        /// Writes as many characters as fit in maxLength bytes and pads the rest of the field with
        /// lastBytes; a null string becomes a field made wholly of lastBytes.
        /// </summary>
        private static void WriteString(string str, byte[] data, int offset, int maxLength, Encoding enc, byte lastBytes)
        {
            if (str != null)
            {
                // One byte per character is taken as the upper bound, and characters are dropped
                // until the encoded length fits. Example: in UTF-8, 3 Cyrillic letters with
                // maxLength 5 need 6 bytes, so 2 letters (4 bytes) are written and one pad byte
                // follows.
                int str_to_write = str.Length > maxLength ? maxLength : str.Length;
                while (enc.GetByteCount(str.Substring(0, str_to_write)) > maxLength)
                    str_to_write--;
                int n = enc.GetBytes(str, 0, str_to_write, data, offset);
                // A string that fills the field exactly gets no terminator, and ReadString then
                // reads the whole run.
                for (int n2 = offset + n; n2 < offset + maxLength; n2++)
                    data[n2] = lastBytes;
            }
            else
                for (int n2 = offset; n2 < offset + maxLength; n2++)
                    data[n2] = lastBytes;
        }

        /// <summary>
        /// Mirror of the reading method: members are written at offset plus their own Offset. Array
        /// entries beyond the attribute Length are dropped, and missing ones leave the buffer bytes
        /// as they were (zero in a fresh buffer), as does a null array, nested record or entry.
        /// </summary>
        private static void WriteClass(object obj, byte[] data, int offset, Encoding enc)
        {
            // Members come from the runtime type of obj, which must not be null.
            Type type = obj.GetType();
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(type, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;
            
            foreach (MemberInfo mi in (from x in type.GetMembers(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) where x.MemberType == MemberTypes.Field || x.MemberType == MemberTypes.Property select x).ToArray())
            {
                BinaryFieldAttribute attrFld = Attribute.GetCustomAttribute(mi, typeof(BinaryFieldAttribute)) as BinaryFieldAttribute;
                BinaryStringAttribute attrStr = Attribute.GetCustomAttribute(mi, typeof(BinaryStringAttribute)) as BinaryStringAttribute;
                BinaryArrayAttribute attrArr = Attribute.GetCustomAttribute(mi, typeof(BinaryArrayAttribute)) as BinaryArrayAttribute;

                if (attrFld != null)
                {
                    Type mtype = null;
                    if (mi.MemberType == MemberTypes.Field)
                        mtype = (mi as FieldInfo).FieldType;
                    if (mi.MemberType == MemberTypes.Property)
                        mtype = (mi as PropertyInfo).PropertyType;

                    object val = null;
                    if (mi.MemberType == MemberTypes.Field)
                        val = (mi as FieldInfo).GetValue(obj);
                    if (mi.MemberType == MemberTypes.Property)
                        val = (mi as PropertyInfo).GetValue(obj, null);

                    if (mtype.IsValueType)
                    {
                        // The value arrives boxed and is marshalled at offset plus Offset.
                        WriteStruct(val, data, offset + attrFld.Offset);
                    }
                    else if (mtype == typeof(string))
                    {
                        WriteString(val as string, data, offset + attrFld.Offset, attrStr.MaxLength, enc, attrStr.LastBytes);
                    }
                    else if (mtype.IsArray)
                    {
                        Type etype = mtype.GetElementType();
                        Array a = val as Array;
                        // A null array leaves its bytes untouched, and continue moves on to the
                        // next member.
                        if (a == null)
                            continue;
                        if (etype.IsValueType)
                        {
                            int el_size = Marshal.SizeOf(etype);
                            // Stops at the shorter of the attribute Length and the actual array.
                            for (int i = 0; i < attrArr.Length && i < a.Length; i++)
                                WriteStruct(a.GetValue(i), data, offset + attrFld.Offset + el_size * i);
                        }
                        else if (etype == typeof(string))
                        {
                            for (int i = 0; i < attrArr.Length && i < a.Length; i++)
                                WriteString(a.GetValue(i) as string, data, offset + attrFld.Offset + attrStr.MaxLength * i, attrStr.MaxLength, enc, attrStr.LastBytes);
                        }
                        else
                        {
                            BinaryLayoutAttribute _attrLayout = Attribute.GetCustomAttribute(etype, typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;
                            for (int i = 0; i < attrArr.Length && i < a.Length; i++)
                                if (a.GetValue(i) != null)
                                    WriteClass(a.GetValue(i), data, offset + attrFld.Offset + _attrLayout.Size * i, enc);
                        }
                    }
                    else if (val != null)
                    {
                        WriteClass(val, data, offset + attrFld.Offset, enc);
                    }
                }
            }
        }

        public static void WriteClass<T>(this Stream s, T obj)
        {
            WriteClass<T>(s, obj, Encoding.Default);
        }
        /// <summary>
        /// The buffer holds Size bytes and starts zeroed, so bytes that no member writes stay 0;
        /// the whole record goes out in one Write.
        /// </summary>
        public static void WriteClass<T>(this Stream s, T obj, Encoding enc)
        {
            CheckAttributes(typeof(T));
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(typeof(T), typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;

            byte[] data = new byte[attrLayout.Size];
            WriteClass(obj, data, 0, enc);
            s.Write(data, 0, data.Length);
        }

        public static void WriteClasses<T>(this Stream s, IEnumerable<T> objs)
        {
            WriteClasses<T>(s, objs, Encoding.Default);
        }
        /// <summary>
        /// objs is counted and indexed more than once, so it must yield the same items in the same
        /// order each time. Example: 3 items of Size 20 fill a 60-byte buffer, with item 1 at byte
        /// 20, written in one call.
        /// </summary>
        public static void WriteClasses<T>(this Stream s, IEnumerable<T> objs, Encoding enc)
        {
            CheckAttributes(typeof(T));
            BinaryLayoutAttribute attrLayout = Attribute.GetCustomAttribute(typeof(T), typeof(BinaryLayoutAttribute)) as BinaryLayoutAttribute;

            byte[] data = new byte[attrLayout.Size * objs.Count()];
            for (int i = 0; i < objs.Count(); ++i)
                WriteClass(objs.ElementAt(i), data, i * attrLayout.Size, enc);
            s.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Fills data from the stream, reading again after a read that returns only a part.
        /// </summary>
        private static void ReadExactly(Stream s, byte[] data)
        {
            int read = 0, n;
            // A Read that returns 0 means the stream has ended; the loop stops and the check below
            // throws. Example: for 10 bytes, a stream that returns 4 and then 6 succeeds in two
            // reads.
            while (read < data.Length && (n = s.Read(data, read, data.Length - read)) > 0)
                read += n;
            if (read < data.Length)
                throw new Exception(STREAM_TOO_SHORT);
        }

        /// <summary>
        /// Pins data so that PtrToStructure can read from its address plus offset. The caller must
        /// keep offset + Marshal.SizeOf(type) inside the array, since nothing here checks it;
        /// CheckAttributes ensures this for record members read from a Size-byte buffer.
        /// </summary>
        private static object ReadStruct(Type type, byte[] data, int offset)
        {
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            object obj = Marshal.PtrToStructure(dataHandle.AddrOfPinnedObject()+offset, type);
            dataHandle.Free();

            return obj;
        }

        /// <summary>
        /// считать структуру из потока.
        /// </summary>
        /// <typeparam name="T">тип структуры</typeparam>
        /// <param name="s">поток</param>
        /// <returns>считанная структура</returns>
        public static T ReadStruct<T>(this Stream s) where T : struct
        {
            // Reads Marshal.SizeOf(T) bytes, repeating after partial reads, then marshals them; a
            // stream that is too short throws.
            int size = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[size];
            ReadExactly(s, data);

            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var rezult = (T)ReadStruct(typeof(T), data, 0);
            dataHandle.Free();
            return rezult;
        }

        //Read Struct from Buffer
        public static T ReadStruct<T>(byte[] buffer, int Offset) where T : struct
        {
            // Works like the stream overload but reads from buffer at Offset, with the same bounds
            // precondition as the private ReadStruct.
            int size = Marshal.SizeOf(typeof(T));
            GCHandle dataHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            T result = (T)ReadStruct(typeof(T), buffer, Offset);
            dataHandle.Free();
            return result;
        }

        /// <summary>
        /// считать массив структур из потока.
        /// </summary>
        /// <typeparam name="T">тип структуры</typeparam>
        /// <param name="s">поток</param>
        /// <param name="count">количество структур</param>
        /// <returns>массив структур</returns>
        public static T[] ReadStructs<T>(this Stream s, int count) where T : struct
        {
            T[] structs = new T[count];
            s.ReadStructs<T>(structs, 0, count);
            return structs;
        }

        /// <summary>
        /// считать массив структур из потока.
        /// </summary>
        /// <typeparam name="T">тип структуры</typeparam>
        /// <param name="s">поток</param>
        /// <param name="dest">массив, в который считываются структуры</param>
        /// <param name="offset">индекс первой структуры в массиве</param>
        /// <param name="count">количество структур</param>
        public static void ReadStructs<T>(this Stream s, T[] dest, int offset, int count) where T : struct
        {
            // Bytes are read one at a time and written straight into dest from element offset
            // onward, so dest must hold offset + count elements. Example: an 8-byte T with count 3
            // reads 24 bytes.
            int size = Marshal.SizeOf(typeof(T));

            // The pin keeps dest from moving while raw bytes are written through dest_ptr.
            GCHandle hDest = GCHandle.Alloc( dest, GCHandleType.Pinned );

            var bytelength = size * count;

            var dest_ptr = Marshal.UnsafeAddrOfPinnedArrayElement<T>( dest, offset );

            for( int i = 0; i < bytelength; i++ ) 
            {
                int b = s.ReadByte( );
                // ReadByte returns -1 at the end of the stream; the handle is freed before
                // throwing, and the elements already filled keep their new bytes.
                if (b < 0)
                {
                    hDest.Free( );
                    throw new Exception(STREAM_TOO_SHORT);
                }
                Marshal.WriteByte( dest_ptr, i, (byte)b );
            }
            
            hDest.Free( );
            return;
        }

        /// <summary>
        /// Marshals the boxed value into data at offset; false tells StructureToPtr not to free
        /// anything previously at that address.
        /// </summary>
        private static void WriteStruct(object str, byte[] data, int offset)
        {
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var ptr = Marshal.UnsafeAddrOfPinnedArrayElement<byte>(data, offset);
            Marshal.StructureToPtr(str, ptr, false);
            dataHandle.Free();
        }

        /// <summary>
        /// записать структуру в поток.
        /// </summary>
        /// <typeparam name="T">тип структуры</typeparam>
        /// <param name="s">поток</param>
        /// <param name="str">структура</param>
        public static void WriteStruct<T>(this Stream s, T str) where T : struct
        {
            // The struct is marshalled into its own buffer first, then written in one call.
            int size = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[size];

            WriteStruct(str, data, 0);
            s.Write(data, 0, data.Length);
        }

        /// <summary>
        /// записать массив структур в поток.
        /// </summary>
        /// <typeparam name="T">тип структуры</typeparam>
        /// <param name="s">поток</param>
        /// <param name="structs">массив структур</param>
        public static void WriteStructs<T>(this Stream s, T[] structs) where T : struct
        {
            // A null array writes nothing and does not throw.
            if (structs != null) WriteStructs<T>(s, structs, 0, structs.Length);
        }

        /// <summary>
        /// записать массив структур в поток.
        /// </summary>
        /// <typeparam name="T">тип структуры</typeparam>
        /// <param name="s">поток</param>
        /// <param name="structs">массив структур</param>
        public static void WriteStructs<T>(this Stream s, T[] structs, int offset, int count) where T : struct
        {
            // Copies the raw bytes of count elements, starting at element offset, one byte at a
            // time; offset + count must stay within the array.
            int size = Marshal.SizeOf(typeof(T));
            GCHandle hSource = GCHandle.Alloc(structs, GCHandleType.Pinned);

            var bytelength = size * count;

            var source_ptr = Marshal.UnsafeAddrOfPinnedArrayElement<T>(structs, offset);

            for (int i = 0; i < bytelength; i++)
                s.WriteByte(Marshal.ReadByte(source_ptr, i));

            hSource.Free();
            return;
        }
    }
}
