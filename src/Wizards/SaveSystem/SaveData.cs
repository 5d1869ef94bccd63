/*
 * Reads and writes a line-based text save format. Lines '<Name>' and '</Name>' open and close
 * nested blocks, 'key = value' lines hold data, keys ending in '[]' add to a list, and blank or
 * '#' lines are skipped. FileReader keeps a stack of open blocks and one line of lookahead.
 * DataBlock pulls lines from it while the current block keeps its name and files them into pairs
 * and lists, and FileBlockReader walks a file yielding such blocks. DataPair converts values to
 * and from strings with the invariant culture, and the typed getters on DataBlock fall back to a
 * default or null when a key is absent or fails to parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Wizards.SaveSystem
{
    #region DataBlock
    /// <summary>
    /// Holds one named block's contents: single values by key, and repeated '[]' values grouped
    /// into lists. Pair keys and list keys live in separate dictionaries, so the same name can be
    /// both.
    /// </summary>
    public class DataBlock
    {
        public string filename { get; private set; }
        public string name { get; private set; }
        private readonly Dictionary<string, DataPair> dataPairs;
        private readonly Dictionary<string, DataList> dataLists;
        /// <summary>
        /// Shared instance made by the private constructor, with a null name and filename and no
        /// entries.
        /// </summary>
        public static DataBlock empty = new DataBlock();

        public IEnumerable<DataPair> DataPairs => dataPairs.Values;

        /// <summary>
        /// The block name is taken from reader.currentBlock, so the reader must already hold the
        /// block's opening tag as its next line. Reading stops at that block's closing tag, which
        /// stays unread in the reader.
        /// </summary>
        public static DataBlock CreateFromFileReader(FileReader _reader)
        {
            DataBlock newBlock = new DataBlock { filename = _reader.filename };
            newBlock.ReadFromFile(_reader);
            return newBlock;
        }

        /// <summary>
        /// Discards lines until the block that is current on entry is no longer on the reader's
        /// stack, so any blocks nested in it are skipped too. Its closing tag remains as the
        /// reader's next line.
        /// </summary>
        public static void SkipBlock(FileReader _reader)
        { 
            string topBlock = _reader.currentBlock;
            while (!_reader.endOfFile && (_reader.currentBlock == topBlock || _reader.BlockInProgress(topBlock)))
            {
                _reader.ReadLine();
            }
        }

        /// <summary>
        /// Only single pairs are searched, so a key that exists only as a list gives _default.
        /// </summary>
        public string GetValueOrDefault(string _key, string _default = null)
        {
            if (dataPairs.ContainsKey(_key))
            {
                return dataPairs[_key].value;
            }

            return _default;
        }

        /// <summary>
        /// Only FormatException is caught: a numeral beyond int range throws OverflowException from
        /// int.Parse, which reaches the caller. For example, '12' gives 12, while 'abc' logs and
        /// gives _default.
        /// </summary>
        public int GetIntValueOrDefault(string _key, int _default = 0)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsInt;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse int:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        /// <summary>
        /// Follows the int getter but parses with the invariant culture, so '1.5' reads as 1.5
        /// whatever the machine's locale is, and '1,5' logs and gives _default.
        /// </summary>
        public float GetFloatValueOrDefault(string _key, float _default)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsFloat;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse float:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        /// <summary>
        /// Returns null for an absent or unreadable value, so a caller can tell that case apart
        /// from any stored float, which a default argument cannot do.
        /// </summary>
        public float? GetNullableFloat(string _key)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsFloat;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse float:", this[_key]);
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// bool.Parse ignores case and surrounding whitespace, so the 'True' and 'False' written by
        /// ConvertValueToString read back. Values such as '1' or 'yes' log and give _default.
        /// </summary>
        public bool GetBoolValueOrDefault(string _key, bool _default = false)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsBool;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse bool:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        /// <summary>
        /// A value without exactly three ':' parts makes ConvertStringToVector3 throw a plain
        /// Exception, which this catch does not take and which reaches the caller. Only a bad
        /// number inside a part gives _default.
        /// </summary>
        public Vector3 GetVector3ValueOrDefault(string _key, Vector3 _default)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsVector3;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse Vector3:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        /// <summary>
        /// As with Vector3, a wrong part count throws past this catch. Text after '#' is ignored by
        /// the converter.
        /// </summary>
        public Quaternion GetQuaternionValueOrDefault(string _key, Quaternion _default)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsQuaternion;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse Quaternion:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        /// <summary>
        /// Falls back to GridPosition.NullGridPosition, which is also what a stored 'null' decodes
        /// to, so the caller sees the same result in both cases.
        /// </summary>
        public GridPosition GetGridPositionValueOrDefault(string _key) => GetGridPositionValueOrDefault(_key, GridPosition.NullGridPosition);

        /// <summary>
        /// A wrong part count does not throw: ConvertStringToGridPosition logs and returns
        /// NullGridPosition rather than _default. Only a non-integer part, such as '3:x', reaches
        /// the catch and returns _default.
        /// </summary>
        public GridPosition GetGridPositionValueOrDefault(string _key, GridPosition _default)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsGridPosition;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse GridPosition:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        /// <summary>
        /// Reads the four parts in w:x:y:z order, matching how ConvertValueToString writes a
        /// Vector4. A wrong part count throws past this catch.
        /// </summary>
        public Vector4 GetVector4ValueOrDefault(string _key, Vector4 _default)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsVector4;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse Vector4:", this[_key]);
                    return _default;
                }
            }

            return _default;
        }

        public Vector4? GetNullableVector4(string _key)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsVector4;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse Vector4:", this[_key]);
                    return null;
                }
            }

            return null;
        }

        public Quaternion? GetNullableQuaternion(string _key)
        {
            if (dataPairs.ContainsKey(_key))
            {
                try
                {
                    return this[_key].valueAsQuaternion;
                }
                catch (FormatException)
                {
                    Dev.LogError("DataBlock", "Unable to parse Quaternion:", this[_key]);
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts any TEnum. A non-enum type logs inside TryParseEnum and returns _default, and so
        /// does an unknown name.
        /// </summary>
        public TEnum GetEnumValueOrDefault<TEnum>(string _key, TEnum _default)
        {
            if (dataPairs.ContainsKey(_key))
            {
                if (this[_key].TryValueAsEnum(out TEnum value))
                {
                    return value;
                }
            }

            return _default;
        }

        /// <summary>
        /// The struct constraint makes TEnum? possible but does not require an enum, so a non-enum
        /// struct is still logged and gives null.
        /// </summary>
        public TEnum? GetNullableEnumValue<TEnum>(string _key)
            where TEnum : struct, IConvertible
        {
            if (dataPairs.ContainsKey(_key))
            {
                if (this[_key].TryValueAsEnum(out TEnum value))
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Used by the file path and by empty. The file path fills in name and filename afterwards.
        /// </summary>
        private DataBlock()
        {
            dataPairs = new Dictionary<string, DataPair>();
            dataLists = new Dictionary<string, DataList>();
        }

        /// <summary>
        /// Blocks built in code rather than read from a file get the marker '&lt;NONE&gt;' as
        /// filename, so log messages still have something to show.
        /// </summary>
        public DataBlock(string _name)
            :this()
        {
            name = _name;
            filename = "<NONE>";
        }

        /// <summary>
        /// On a missing key this logs and returns a pair keyed '!ERROR!' whose value 'Missing Data:
        /// key' makes valueAsInt or valueAsFloat throw FormatException. The typed getters above
        /// avoid this path by checking ContainsKey first.
        /// </summary>
        public DataPair FindPair(string key)
        {
            if (dataPairs.ContainsKey(key))
            {
                return dataPairs[key];
            }

            Debug.LogErrorFormat("No data pair for key: {0}", key);
            return new DataPair("!ERROR!", $"Missing Data: {key}");
        }

        /// <summary>
        /// Indexer form of FindPair, with the same logging on a missing key.
        /// </summary>
        public DataPair this[string key] => FindPair(key);

        /// <summary>
        /// A missing list logs and returns a new empty list, so a foreach over it simply does
        /// nothing.
        /// </summary>
        public DataList FindList(string key)
        {
            if (dataLists.ContainsKey(key))
            {
                return dataLists[key];
            }

            Debug.LogErrorFormat("No data list for key: {0}", key);
            return new DataList("!ERROR");
        }

        public bool ContainsKey(string key)
        {
            return dataPairs.ContainsKey(key) || dataLists.ContainsKey(key);
        }

        /// <summary>
        /// The block's opening tag is the first line returned, since the reader pushed it when it
        /// became the lookahead. The loop ends when a nested opening tag or the closing tag changes
        /// reader.currentBlock, and that tag is left unread.
        /// </summary>
        private void ReadFromFile(FileReader reader)
        {
            name = reader.currentBlock;
            while (!reader.endOfFile && reader.currentBlock == name)
            {
                string line = reader.ReadLine();
                if (line.StartsWith("<"))
                {
                    // Any other tag line that leaves currentBlock unchanged, such as a closing tag
                    // that did not match the open block, is reported and dropped.
                    if (!line.Equals($"<{name}>"))
                    {
                        // lineNumber already counts the lookahead line, hence the - 1. This is
                        // exact only when no blank or comment lines lie between the two lines.
                        Debug.LogErrorFormat("Unexpected line: \"{0}\" in file: {1} line: {2}, blockName: {3}", line, reader.filename, reader.lineNumber - 1, name);
                    }
                }
                else
                {
                    DataPair dataPair = DataPair.FromLine(line);
                    // For example, 'angles[] = 90' becomes element '90' of the list 'angles'.
                    // Repeated lines append in file order.
                    if (dataPair.key.EndsWith("[]"))
                    {
                        string keyName = dataPair.key.Substring(0, dataPair.key.Length - 2);
                        dataPair = new DataPair(keyName, dataPair.value);
                        AddDataListElement(dataPair);
                    }
                    else if (!(dataPair.key == "!ERROR!" && dataPairs.ContainsKey(dataPair.key)))
                    {
                        AddDataPair(dataPair);
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key is already present.
        /// </summary>
        public void AddDataPair(DataPair _dataPair)
        {
            dataPairs.Add(_dataPair.key, _dataPair);
        }

        /// <summary>
        /// DataList is a struct, but its List&lt;string&gt; is a reference, so the copy returned by
        /// the dictionary indexer still appends to the stored list.
        /// </summary>
        public void AddDataListElement(DataPair _dataPair)
        {
            if (!dataLists.ContainsKey(_dataPair.key))
            {
                dataLists.Add(_dataPair.key, new DataList(_dataPair.key));
            }

            dataLists[_dataPair.key].AddValue(_dataPair.value);
        }
    }


    #endregion

    #region DataList
    /// <summary>
    /// Stores the ordered string values for one key and offers typed views that parse lazily.
    /// </summary>
    public struct DataList : IEnumerable<string>
    {
        public readonly string key;
        private readonly List<string> values;


        public DataList(string key)
        {
            this.key = key;
            this.values = new List<string>();
        }

        public void AddValue(string value)
        {
            values.Add(value);
        }


        #region Content Access Methods

        public IEnumerator<string> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        /// <summary>
        /// Turns an iterator-returning method into an IEnumerable. Each GetEnumerator call invokes
        /// the delegate again, so a view can be walked more than once and each walk parses from
        /// scratch.
        /// </summary>
        private class EnumerableWrapper<T> : IEnumerable<T>
        {
            public delegate IEnumerator<T> EnumeratorDelegate();
            private readonly EnumeratorDelegate thisDelegate;

            public EnumerableWrapper(EnumeratorDelegate theDelegate)
            {
                thisDelegate = theDelegate;
            }

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return thisDelegate();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return thisDelegate();
            }
        }

        /// <summary>
        /// Parsing is deferred: a bad element throws from int.Parse only when iteration reaches it,
        /// not when the property is read.
        /// </summary>
        public IEnumerable<int> valuesAsInt => new EnumerableWrapper<int>(enumerateInts);
        private IEnumerator<int> enumerateInts()
        {
            foreach (var intAsString in values)
            {
                yield return int.Parse(intAsString);
            }
        }

        /// <summary>
        /// Parses with the invariant culture, the same as DataPair.valueAsFloat.
        /// </summary>
        public IEnumerable<float> valuesAsFloat => new EnumerableWrapper<float>(enumerateFloats);
        private IEnumerator<float> enumerateFloats()
        {
            foreach (var floatAsString in values)
            {
                yield return DataPair.StringToFloat(floatAsString);
            }
        }

        public IEnumerable<Vector3> valuesAsVector3 => new EnumerableWrapper<Vector3>(enumeratorVector3s);
        private IEnumerator<Vector3> enumeratorVector3s()
        {
            foreach (var v3AsString in values)
            {
                yield return DataPair.ConvertStringToVector3(v3AsString);
            }
        }

        /// <summary>
        /// Elements without exactly two ':' parts log and yield NullGridPosition instead of
        /// throwing.
        /// </summary>
        public IEnumerable<GridPosition> valuesAsGridPosition => new EnumerableWrapper<GridPosition>(enumeratorGridPositions);
        private IEnumerator<GridPosition> enumeratorGridPositions()
        {
            foreach (var gridPosAsString in values)
            {
                yield return DataPair.ConvertStringToGridPosition(gridPosAsString);
            }
        }

        /// <summary>
        /// The converter strips any text after '#' in each value, so lines written by
        /// ConvertValueToString read back.
        /// </summary>
        public IEnumerable<Quaternion> valuesAsQuaternion => new EnumerableWrapper<Quaternion>(enumeratorQuaternions);
        private IEnumerator<Quaternion> enumeratorQuaternions()
        {
            foreach (var quaternionAsString in values)
            {
                yield return DataPair.ConvertStringToQuaternion(quaternionAsString);
            }
        }

        public IEnumerable<E> valuesAsEnum<E>() => new EnumerableWrapper<E>(enumeratorEnum<E>);
        /// <summary>
        /// Values that fail to parse are dropped without an exception, so the result can be shorter
        /// than the list. A non-enum E logs once per element.
        /// </summary>
        private IEnumerator<E> enumeratorEnum<E>()
        {
            foreach (var valAsString in values)
            {
                if (DataPair.TryParseEnum(valAsString, out E value))
                {
                    yield return value;
                }
            }
        }

        #endregion
    }
    #endregion

    #region DataPair
    /// <summary>
    /// Holds a key and its value already rendered as a string. The typed accessors re-parse that
    /// string on every read and throw on bad input.
    /// </summary>
    public struct DataPair
    {
        public readonly string key;
        public readonly string value;

        public int valueAsInt => int.Parse(value);
        public bool valueAsBool => bool.Parse(value);
        public long valueAsLong => long.Parse(value);
        public float valueAsFloat => StringToFloat(value);
        public Vector3 valueAsVector3 => ConvertStringToVector3(value);
        public Vector4 valueAsVector4 => ConvertStringToVector4(value);
        public GridPosition valueAsGridPosition => ConvertStringToGridPosition(value);
        public Quaternion valueAsQuaternion => ConvertStringToQuaternion(value);
        public bool TryValueAsEnum<T>(out T _result) => TryParseEnum(value, out _result);

        /// <summary>
        /// The value is converted to text at construction. A DataPair built from a string keeps
        /// that string unchanged, and one built from a float keeps its round-trip text.
        /// </summary>
        public DataPair(string key, object valueObj)
        {
            this.key = key;
            value = ConvertValueToString(valueObj);
        }

        /// <summary>
        /// Requires exactly one '='. Both 'a = b = c' and a line with no '=' become a pair keyed
        /// '!ERROR!' holding the whole line. Key and value are trimmed, so 'speed = 2.5' gives
        /// ('speed', '2.5').
        /// </summary>
        public static DataPair FromLine(string line)
        {
            DataPair dataPair;
            string[] lineBits = line.Split('=');
            if (lineBits.Length != 2)
            {
                Debug.LogErrorFormat("Invalid data line \"{0}\"", line);
                dataPair = new DataPair("!ERROR!", line);
            }
            else
            {
                dataPair = new DataPair(lineBits[0].Trim(), lineBits[1].Trim());
            }
            return dataPair;
        }
        
        /// <summary>
        /// Inverse of FromLine for single values: it writes spaces around '=' that FromLine trims
        /// off again.
        /// </summary>
        public string GetFileLine()
        {
            return $"{key} = {value}";
        }

        public override string ToString()
        {
            return GetFileLine();
        }

        /// <summary>
        /// The type tests run in order and the first match wins. A null valueObj fails every
        /// pattern and then throws NullReferenceException at GetType. Unlisted types such as double
        /// log and yield an '!ERROR!' string instead of throwing, so saving continues.
        /// </summary>
        public static string ConvertValueToString(object valueObj)
        {
            if (valueObj is float _float)
            {
                return FloatToString(_float);
            }
            else if (valueObj is Vector3 _vector3)
            {
                return $"{FloatToString(_vector3.x)}:{FloatToString(_vector3.y)}:{FloatToString(_vector3.z)}";
            }
            else if (valueObj is Vector4 _vector4)
            {
                // Writes w first, then x, y and z; ConvertStringToVector4 reads the same order.
                return $"{FloatToString(_vector4.w)}:{FloatToString(_vector4.x)}:{FloatToString(_vector4.y)}:{FloatToString(_vector4.z)}";
            }
            else if (valueObj is GridPosition _gridPosition)
            {
                // The null position is written as the word 'null', which
                // ConvertStringToGridPosition maps back.
                if (_gridPosition == GridPosition.NullGridPosition)
                {
                    return "null";
                }
                return $"{_gridPosition.x}:{_gridPosition.z}";
            }
            else if (valueObj is Quaternion _quaternion)
            {
                // The text after '#' shows Euler angles for someone reading the file. On read,
                // everything from '#' on is cut off and only the four components are used.
                return $"{FloatToString(_quaternion.w)}:{FloatToString(_quaternion.x)}:{FloatToString(_quaternion.y)}:{FloatToString(_quaternion.z)} #{_quaternion.eulerAngles}";
            }
            else if (valueObj.GetType().IsEnum)
            {
                return EnumToString(valueObj);
            }
            else if (valueObj is int || valueObj is long || valueObj is string || valueObj is bool)
            {
                // bool.ToString gives 'True' or 'False', which bool.Parse accepts back.
                return valueObj.ToString();
            }
            else
            {
                Debug.LogErrorFormat("Unable to convert ({0}:\"{1}\") to string for file saving", valueObj.GetType().Name, valueObj.ToString());
                return $"!ERROR! could not convert {valueObj.GetType().Name} : \"{valueObj.ToString()}\"";
            }
        }

        /// <summary>
        /// Format 'R' with the invariant culture gives text that parses back to the same float and
        /// always uses '.' as the decimal point; for example, 0.1f writes as '0.1'.
        /// </summary>
        public static string FloatToString(float _value)
        {
            return _value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static float StringToFloat(string _value)
        {
            return float.Parse(_value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// For example, '1:2.5:-3' gives (1, 2.5, -3). A wrong part count throws a plain Exception,
        /// and a bad number throws FormatException from StringToFloat.
        /// </summary>
        public static Vector3 ConvertStringToVector3(string value)
        {
            string[] xyz = value.Split(':');
            if (xyz.Length != 3)
            {
                throw new Exception($"value not formatted as Vector3: \"{value}\"");
            }
            Vector3 vec;
            vec.x = StringToFloat(xyz[0]);
            vec.y = StringToFloat(xyz[1]);
            vec.z = StringToFloat(xyz[2]);
            return vec;
        }

        public static Vector4 ConvertStringToVector4(string value)
        {
            string[] xyz = value.Split(':');
            if (xyz.Length != 4)
            {
                throw new Exception($"value not formatted as Vector4: \"{value}\"");
            }
            Vector4 vec;
            vec.w = StringToFloat(xyz[0]);
            vec.x = StringToFloat(xyz[1]);
            vec.y = StringToFloat(xyz[2]);
            vec.z = StringToFloat(xyz[3]);
            return vec;
        }

        /// <summary>
        /// For example, '4:-2' gives x 4 and z -2. Unlike the other converters, a wrong part count
        /// logs and returns NullGridPosition, though a non-integer part still throws
        /// FormatException.
        /// </summary>
        public static GridPosition ConvertStringToGridPosition(string value)
        {
            if (value == "null")
            {
                return GridPosition.NullGridPosition;
            }
            string[] xz = value.Split(':');
            if (xz.Length != 2)
            {
                Dev.LogError("SaveSystem", "Value not formatted as GridPosition:", value);
                return GridPosition.NullGridPosition;
            }
            return new GridPosition { x = int.Parse(xz[0]), z = int.Parse(xz[1]) };
        }

        /// <summary>
        /// The '#' marks the start of the Euler-angle text added on write; cutting there before
        /// splitting keeps the ':' count at four. The error message shows the uncut value.
        /// </summary>
        public static Quaternion ConvertStringToQuaternion(string value)
        {
            string cleanValue = value;
            int commentIndex = cleanValue.IndexOf("#");
            if (commentIndex >= 0)
            {
                cleanValue = cleanValue.Substring(0, commentIndex).Trim();
            }
            string[] xyz = cleanValue.Split(':');
            if(xyz.Length != 4)
            {
                throw new Exception($"value not formatted as Quaternion: \"{value}\"");
            }
            Quaternion vec;
            vec.w = StringToFloat(xyz[0]);
            vec.x = StringToFloat(xyz[1]);
            vec.y = StringToFloat(xyz[2]);
            vec.z = StringToFloat(xyz[3]);
            return vec;
        }

        /// <summary>
        /// Enum.Parse matches names case-sensitively and also accepts numeric text, so '2' parses
        /// even if no member has that value. Parse failures come back as false instead of throwing.
        /// </summary>
        public static bool TryParseEnum<T>(string value, out T result)
        {
            if (typeof(T).IsEnum)
            {
                try
                {
                    result = (T)System.Enum.Parse(typeof(T), value);
                    return true;
                }
                catch (ArgumentException)
                {
                    result = default;
                    return false;
                }
            }

            Dev.LogError("ParseEnum", $"Type {typeof(T).Name} is not an enum, cannot parse");
            result = default;
            return false;
        }

        /// <summary>
        /// Returns the member name, the form that TryParseEnum reads back. A non-enum value throws.
        /// </summary>
        public static string EnumToString(object value)
        {
            Type type = value.GetType();
            if (type.IsEnum)
            {
                return System.Enum.GetName(type, value);
            }

            throw new Exception($"Type {type.Name} is not an enum, cannot convert to string");
        }


    }

    #endregion

    #region FileBlockReader class

    /// <summary>
    /// Each enumeration opens its own FileReader on the file, and the enumerator's Dispose closes
    /// it, so a foreach releases the file when it ends.
    /// </summary>
    public class FileBlockReader : IEnumerable<DataBlock>
    {
        private string filename;
        public FileBlockReader(string _filename)
        {
            filename = _filename;
        }

        public IEnumerator<DataBlock> GetEnumerator()
        {
            return new DataBlockEnumerator(filename);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new DataBlockEnumerator(filename);
        }

        private class DataBlockEnumerator : IEnumerator<DataBlock>
        {
            private readonly string filename;
            private FileReader fileReader;
            private DataBlock currentBlock;

            public DataBlockEnumerator(string _filename)
            {
                filename = _filename;
                fileReader = new FileReader(filename);
                currentBlock = null;
            }

            public DataBlock Current => currentBlock;

            object IEnumerator.Current => currentBlock;

            public void Dispose()
            {
                if (fileReader != null)
                {
                    fileReader.Dispose();
                    fileReader = null;
                }
            }

            /// <summary>
            /// Lines outside any block are stepped over one at a time, and so are the own lines of
            /// the container blocks Configuration, Static and NonStatic. The first line whose
            /// current block has any other name starts a new DataBlock, which consumes lines up to
            /// its closing tag. Blocks nested in those containers are therefore yielded, but the
            /// containers themselves never are.
            /// </summary>
            public bool MoveNext()
            {
                currentBlock = null;
                while (!fileReader.endOfFile)
                {
                    if (string.IsNullOrEmpty(fileReader.currentBlock))
                    {
                        fileReader.ReadLine();
                    }
                    else if (fileReader.currentBlock == "Configuration" || fileReader.currentBlock == "Static" || fileReader.currentBlock == "NonStatic")
                    {
                        fileReader.ReadLine();
                    }
                    else
                    {
                        currentBlock = DataBlock.CreateFromFileReader(fileReader);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Reopens the file so that the next MoveNext starts from the top.
            /// </summary>
            public void Reset()
            {
                fileReader.Dispose();
                fileReader = new FileReader(filename);
            }
        }
    }

    #endregion

    #region FileReader
    /// <summary>
    /// Reads a text file one kept line at a time, holding the next line in currentLine and the
    /// names of open blocks on blockStack. Tags are pushed or popped as soon as they become the
    /// next line, so currentBlock and BlockInProgress describe the line ReadLine will return next,
    /// not the one it returned last.
    /// </summary>
    public class FileReader : IDisposable
    {
        private readonly StreamReader reader;
        private readonly Stack<string> blockStack;
        private string currentLine;

        public string filename { get; private set; }
        public int lineNumber { get; private set; }
        /// <summary>
        /// Becomes true once the stream has no further line that GetNextLine would keep.
        /// </summary>
        public bool endOfFile => currentLine == null;
        /// <summary>
        /// Gives an empty string when no block is open, such as before the first tag or between
        /// top-level blocks.
        /// </summary>
        public string currentBlock
        {
            get
            {
                if (blockStack.Count > 0)
                {
                    return blockStack.Peek();
                }
                return "";
            }
        }

        /// <summary>
        /// The StreamReader opens the file here and throws if it cannot. The first kept line is
        /// loaded at once, so endOfFile and currentBlock are valid before any ReadLine.
        /// </summary>
        public FileReader(string filename)
        {
            this.filename = filename;
            reader = new StreamReader(filename);
            blockStack = new Stack<string>();
            lineNumber = 0;
            GetNextLine();
        }

        /// <summary>
        /// Returns the held line and loads the next, which may change currentBlock. After the last
        /// line it returns null.
        /// </summary>
        public string ReadLine()
        {
            string line = currentLine;
            GetNextLine();
            return line;
        }

        /// <summary>
        /// Discards the held line, normally the block's opening tag, then copies raw lines, blank
        /// and '#' lines included, until the block's closing tag is next. That tag stays unread,
        /// and the writer's own StartBlock and EndBlock calls frame the copy.
        /// </summary>
        public void CopyBlock(string _blockName, FileWriter _writer)
        {
            GetNextLine(true);
            _writer.StartBlock(_blockName);
            while (BlockInProgress(_blockName) && !endOfFile)
            {
                _writer.WriteLine(currentLine);
                GetNextLine(true);
            }
            _writer.EndBlock();
        }

        /// <summary>
        /// Checks the whole stack, so it stays true while the reader is inside a block nested in
        /// blockName.
        /// </summary>
        public bool BlockInProgress(string blockName)
        {
            return blockStack.Contains(blockName);
        }

        /// <summary>
        /// Reads raw lines until one is kept: tag and data lines always, blank and '#' lines only
        /// when _includeComments is true. If the stream ends first, currentLine becomes null, which
        /// is what endOfFile tests.
        /// </summary>
        private void GetNextLine(bool _includeComments = false)
        {
            bool lineComplete = false;
            while (!reader.EndOfStream && !lineComplete)
            {
                currentLine = reader.ReadLine().Trim();
                lineNumber++;
                if (currentLine.Equals("") || currentLine.StartsWith("#"))
                {
                    // just comment or whitespace
                    lineComplete = _includeComments;
                }
                else if (currentLine.StartsWith("<"))
                {
                    // block start or end
                    if (currentLine.StartsWith("</"))
                    {
                        // block end
                        string expectedBlockEnd = "";
                        if (blockStack.Count > 0)
                        {
                            expectedBlockEnd = $"</{blockStack.Peek()}>";
                        }

                        // A closing tag that does not match the innermost open block is logged and
                        // leaves the stack unchanged, but the line is still kept and returned.
                        if (currentLine.Equals(expectedBlockEnd))
                        {
                            blockStack.Pop();
                        }
                        else
                        {
                            Dev.Log("Error", "Unexpected end block \"", currentLine, "\" in file:", filename, "line:", lineNumber);
                        }
                    }
                    else
                    {
                        // block start
                        string blockName = currentLine.Substring(1, currentLine.Length - 2);
                        // The name is the tag minus its first and last characters, so '<Walls>'
                        // pushes 'Walls'.
                        blockStack.Push(blockName);
                    }
                    lineComplete = true;
                }
                else
                {
                    lineComplete = true;
                }
            }

            if (!lineComplete)
            {
                currentLine = null;
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }


    #endregion
}
