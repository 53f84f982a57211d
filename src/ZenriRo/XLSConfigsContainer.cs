/*
 * Loads configuration objects from XLS workbooks read by ExcelBinaryReader. Each sheet is mapped
 * to a type either by a "#type:" first cell or by AddSheetType, header-row column names are bound
 * to the type's public fields, and each further row becomes one instance stored under the sheet
 * name. Cells for fields that refer to other configs are captured while loading but resolved only
 * when AutoUpdateLinks is called, so all workbooks should be added first. Queries pick sheets by
 * the type of their first object and match a string key field. Validate filters the stored
 * configs, and the Print methods dump them as text.
 */
using UnityEngine;
using System.IO;
using System;
using System.Reflection;
using System.Collections.Generic;
using Excel;
using System.Linq;
using System.Text;

namespace ZenriRo
{
    public class XLSConfigsContainer
    {


        /// <summary>
        /// Lives only during AddXLSConfig; the field setters read whatever row the reader currently
        /// holds, and StopLoading nulls it.
        /// </summary>
        protected Excel.ExcelBinaryReader _excelReader;

        /// <summary>
        /// Name and type of the sheet being loaded; both stay null for a sheet with no known type,
        /// and that sheet's rows are then dropped.
        /// </summary>
        protected string _currentSheetName;

        protected Type _currentSheetType;

        /// <summary>
        /// Sheet name to type, used when a sheet's first cell holds no "#type:" line.
        /// </summary>
        protected Dictionary<string, Type> _sheetToTypeAssociation = new Dictionary<string, Type>();

        /// <summary>
        /// Loaded configs keyed by sheet name; a later sheet with the same name replaces the
        /// earlier array, even when it comes from another workbook.
        /// </summary>
        protected Dictionary<string, object[]> _configs = new Dictionary<string, object[]>();

        /// <summary>
        /// Rows of the current sheet; they are copied to an array when stored, so clearing the list
        /// for the next sheet leaves stored configs untouched.
        /// </summary>
        protected List<object> _currentSheetConfigs = new List<object>();

        /// <summary>
        /// One setter per bound field of the current sheet type, rebuilt by StartNewSheet and run
        /// on each row by CreateNextConfig.
        /// </summary>
        protected List<Action<object>> _columnsDataActions = new List<Action<object>>();

        /// <summary>
        /// Deferred link resolvers that each take the key field name; they build up across all
        /// loads until Clear, and AutoUpdateLinks never removes them.
        /// </summary>
        protected List<Action<string>> _autoLinksActions = new List<Action<string>>();




        /// <summary>
        /// Returns null for an unknown sheet name instead of throwing.
        /// </summary>
        public object[] this[string index]
        {
            get
            {
                if (!_configs.ContainsKey(index))
                    return null;

                return _configs[index];
            }
        }

        public XLSConfigsContainer()
        {
        }

        public virtual void AddSheetType(string sheetName, Type sheetType)
        {
            _sheetToTypeAssociation[sheetName] = sheetType;
        }

        /// <summary>
        /// The whole file is read into memory first; any exception while reading or loading is
        /// logged as a warning and gives false.
        /// </summary>
        public virtual bool AddXLSFile(string filePath)
        {
            try
            {
                var buffer = File.ReadAllBytes(filePath);
                using(var xlsStream = new MemoryStream(buffer)){
                    return AddXLSConfig(xlsStream);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("AddXLSFile file [{0}] opening error [{1}]", filePath, e.Message));
            }

            return false;
        }

        /// <summary>
        /// Loads the workbook bytes from a Unity Resources TextAsset; unlike AddXLSFile, it does
        /// not catch exceptions thrown while loading.
        /// </summary>
        public bool AddXLSAsset(string assetPath)
        {
            var asset = Resources.Load(assetPath) as TextAsset;
            if (asset == null)
            {
                Debug.LogError(string.Format("AddXLSAsset TextAsset[{0}] not found", assetPath));
                return false;
            }
            using(var xlsStream = new MemoryStream(asset.bytes)){
                return AddXLSConfig(xlsStream);
            }
        }

        /// <summary>
        /// Walks every sheet (each NextResult) and every row. The row at Depth 1 sets up the sheet,
        /// other rows become configs unless their first cell starts with '~', and each sheet's list
        /// is stored when that sheet ends. A reader error reported through ExceptionMessage makes
        /// the result false, but loading still goes on.
        /// </summary>
        protected virtual bool AddXLSConfig(Stream xlsStream)
        {
            if (xlsStream == null)
                return false;


            bool isSuccess = true;
            

            // A new reader is created for each call, so one container can take several workbooks
            // in turn.
            _excelReader = new ExcelBinaryReader();
            _excelReader.Initialize(xlsStream);
            if (!string.IsNullOrEmpty(_excelReader.ExceptionMessage))
            {
                Debug.LogError("AddXlsConfig exception " + _excelReader.ExceptionMessage);
                isSuccess = false;
            }
            do
            {

                while (_excelReader.Read())
                {
                    if (_excelReader.Depth == 1)
                        StartNewSheet();
                    else
                    {
                        string firstCell = _excelReader.GetString(0);
                        // Comment rows: a first cell such as "~note" skips the row, while an empty
                        // first cell still creates a config.
                        if (string.IsNullOrEmpty(firstCell) || firstCell[0] != '~')
                            _currentSheetConfigs.Add(CreateNextConfig());
                    }
                }
                // Covers a row the reader still holds after Read has returned false, using the
                // same '~' rule.
                if (_excelReader.Depth > 1)
                {
                    string firstCell = _excelReader.GetString(0);
                    if (string.IsNullOrEmpty(firstCell) || firstCell[0] != '~')
                        _currentSheetConfigs.Add(CreateNextConfig());
                }

                // Stores the sheet now; a sheet with no rows or no known type adds nothing.
                ApplyCurrentSheetToConfig();
            }
            while (_excelReader.NextResult());

            if (!string.IsNullOrEmpty(_excelReader.ExceptionMessage))
            {
                Debug.LogError("AddXlsConfig exception " + _excelReader.ExceptionMessage);
                isSuccess = false;
            }

            // StopLoading stores the last sheet again and closes the reader.
            StopLoading();

            return isSuccess;
        }

        /// <summary>
        /// Matches the exact type or a class derived from it; IsSubclassOf is false for interfaces,
        /// so an interface given as the target matches nothing.
        /// </summary>
        public static bool IsConfigType(Type typeOfValue, Type targetCfgType)
        {
            if (typeOfValue == null || targetCfgType == null)
                return false;

            return typeOfValue == targetCfgType || typeOfValue.IsSubclassOf(targetCfgType);
        }

        public virtual T GetConfig<T>(string id) where T : class
        {
            return GetConfig<T>("id", id);
        }

        /// <summary>
        /// Looks up a public string field named keyName and returns the first config whose value
        /// equals id, using ordinal string equality. Only sheets whose first object matches T are
        /// searched.
        /// </summary>
        public virtual T GetConfig<T>(string keyName, string id) where T : class
        {

            if (_configs == null || _configs.Count <= 0 || string.IsNullOrEmpty(id))
                return null;


            // GetField without binding flags finds only public fields, so a non-public key is
            // reported as missing.
            FieldInfo keyField = typeof(T).GetField(keyName);
            if (keyField == null)
            {
                Debug.LogError(string.Format("GetConfig<{0}>(...) - Type do not contain field [{1}]", typeof(T).Name, keyName));
                return null;
            }

            if (keyField.FieldType != typeof(string))
            {
                Debug.LogError(string.Format("GetConfig<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", typeof(T).Name, keyName, keyField.FieldType.Name));
                return null;
            }


            Type configType = typeof(T);

            foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
            {
                if (sheetTocconfigs.Value.Length <= 0)
                    continue;

                // Each stored sheet holds objects of one created type, so its first element
                // decides for the whole sheet.
                var cfg0Type = sheetTocconfigs.Value[0].GetType();
                if (IsConfigType(cfg0Type, configType))
                {
                    foreach (var cfg in sheetTocconfigs.Value)
                    {
                        if (id == (keyField.GetValue(cfg) as string))
                            return cfg as T;
                    }
                }
            }
            return null;
        }

        public virtual T[] GetAllConfigs<T>() where T : class
        {
            return GetAllConfigs<T>((Predicate<T>)null);
        }

        /// <summary>
        /// Returns null when nothing is loaded at all, but an empty array when no sheet matches; a
        /// null predicate keeps every config of type T.
        /// </summary>
        public virtual T[] GetAllConfigs<T>(Predicate<T> predicate) where T : class
        {
            if (_configs == null || _configs.Count <= 0)
                return null;

            List<T> configs = new List<T>();

            Type configType = typeof(T);

            foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
            {
                if (sheetTocconfigs.Value.Length <= 0)
                    continue;

                var cfg0Type = sheetTocconfigs.Value[0].GetType();
                if (IsConfigType(cfg0Type, configType))
                {
                    foreach (var cfg in sheetTocconfigs.Value)
                    {
                        if ((predicate == null || predicate(cfg as T)))
                            configs.Add(cfg as T);

                    }
                }
            }

            return configs.ToArray();
        }

        /// <summary>
        /// Adds up the lengths of whole sheets whose first object matches T, without looking at
        /// their items.
        /// </summary>
        public virtual int GetAllConfigsCount<T>() where T : class
        {
            if (_configs == null || _configs.Count <= 0)
                return 0;

            int count = 0;
            Type configType = typeof(T);

            foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
            {
                if (sheetTocconfigs.Value.Length <= 0)
                    continue;

                var cfg0Type = sheetTocconfigs.Value[0].GetType();
                if (IsConfigType(cfg0Type, configType))
                    count += sheetTocconfigs.Value.Length;
            }

            return count;
        }


        /// <summary>
        /// Resolves a ';'-separated id list in order and puts null where an id is not found, so
        /// "a;x;b" with x missing gives [a, null, b].
        /// </summary>
        public virtual T[] GetConfigs<T>(string keyName, string idsLine) where T : class
        {
            if (_configs == null || _configs.Count <= 0)
                return null;

            FieldInfo keyField = typeof(T).GetField(keyName);
            if (keyField == null)
            {
                Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type do not contain field [{1}]", typeof(T).Name, keyName));
                return null;
            }

            if (keyField.FieldType != typeof(string))
            {
                Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", typeof(T).Name, keyName, keyField.FieldType.Name));
                return null;
            }

            string[] idsArray = idsLine.Split(';');
            if (idsArray == null || idsArray.Length <= 0)
            {
                Debug.LogError(string.Format("GetConfigs ids list line wrong or empty [{0}]", idsLine));
                return null;
            }

            List<T> result = new List<T>();

            Type configType = typeof(T);

            foreach (var id in idsArray)
            {
                bool isFound = false;

                foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
                {
                    if (sheetTocconfigs.Value.Length <= 0)
                        continue;

                    var cfg0Type = sheetTocconfigs.Value[0].GetType();
                    if (IsConfigType(cfg0Type, configType))
                    {
                        foreach (var cfg in sheetTocconfigs.Value)
                        {
                            if ((keyField.GetValue(cfg) as string) == id)
                            {
                                isFound = true;
                                result.Add(cfg as T);
                                // The break ends only the current sheet, so an id found in several
                                // matching sheets adds one entry per sheet.
                                break;
                            }
                        }
                    }
                }

                if (!isFound)
                {
                    result.Add(null);
                    Debug.LogWarning(string.Format("GetConfigs [{0}].id<key={1}> [{2}] not found", typeof(T).Name, keyName, id));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Non-generic single lookup used by deferred links for object fields; it follows the same
        /// rules as GetConfig&lt;T&gt;.
        /// </summary>
        public virtual object GetConfig(Type configType, string keyName, string id)
        {
            if (_configs == null || _configs.Count <= 0)
                return null;


            FieldInfo keyField = configType.GetField(keyName);
            if (keyField == null)
            {
                Debug.LogError(string.Format("GetConfig<{0}>(...) - Type do not contain field [{1}]", configType.Name, keyName));
                return null;
            }

            if (keyField.FieldType != typeof(string))
            {
                Debug.LogError(string.Format("GetConfig<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", configType.Name, keyName, keyField.FieldType.Name));
                return null;
            }


            foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
            {
                if (sheetTocconfigs.Value.Length <= 0)
                    continue;

                var cfg0Type = sheetTocconfigs.Value[0].GetType();
                if (IsConfigType(cfg0Type, configType))
                {
                    foreach (var cfg in sheetTocconfigs.Value)
                    {
                        if ((keyField.GetValue(cfg) as string) == id)
                            return cfg;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Non-generic list lookup used by deferred links for array fields; an empty keyName or
        /// idsLine gives null.
        /// </summary>
        public virtual object[] GetConfigs(Type configType, string keyName, string idsLine)
        {
            if (_configs == null || _configs.Count <= 0)
                return null;

            if (string.IsNullOrEmpty(keyName))
                return null;

            if (string.IsNullOrEmpty(idsLine))
                return null;

            FieldInfo keyField = configType.GetField(keyName);
            if (keyField == null)
            {
                Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type do not contain field [{1}]", configType.Name, keyName));
                return null;
            }

            if (keyField.FieldType != typeof(string))
            {
                Debug.LogError(string.Format("GetConfigs<{0}>(...) - Type field [{1}] is not of type <string> - [{2}]", configType.Name, keyName, keyField.FieldType.Name));
                return null;
            }
            string[] idsArray = idsLine.Split(';');
            if (idsArray == null || idsArray.Length <= 0)
            {
                Debug.LogError(string.Format("GetConfigs ids list line wrong or empty [{0}]", idsLine));
                return null;
            }

            List<object> result = new List<object>();
            foreach (string id in idsArray)
            {
                bool isFound = false;

                foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
                {
                    if (sheetTocconfigs.Value.Length <= 0)
                        continue;

                    var cfg0Type = sheetTocconfigs.Value[0].GetType();
                    if (IsConfigType(cfg0Type, configType))
                    {
                        foreach (var cfg in sheetTocconfigs.Value)
                        {
                            string cfId = keyField.GetValue(cfg) as string;
                            if (cfId == id)
                            {
                                isFound = true;
                                result.Add(cfg);
                                break;
                            }
                        }
                    }
                }

                if (!isFound)
                {
                    result.Add(null);
                    Debug.LogWarning(string.Format("GetConfigs [{0}].id<key={1}> [{2}] not found", configType.Name, keyName, id));
                }
            }

            // Builds a typed configType array so that FieldInfo.SetValue can store it in a field
            // declared as configType[]. The cast to object[] relies on array covariance, so the
            // element type must be a reference type.
            Array resultArr = Array.CreateInstance(configType, result.Count);
            for (int idx = 0; idx < resultArr.Length; idx++)
                resultArr.SetValue(result[idx], idx);

            return resultArr as object[];
        }


        /// <summary>
        /// Creates new lists instead of clearing the old ones, so loaded data and all pending link
        /// actions are dropped.
        /// </summary>
        public virtual void Clear()
        {
            _configs.Clear();
            _excelReader = null;
            _currentSheetName = null;
            _currentSheetType = null;
            _currentSheetConfigs = new List<object>();
            _columnsDataActions = new List<Action<object>>();
            _autoLinksActions = new List<Action<string>>();
        }

        /// <summary>
        /// Runs every pending link with the given key field, for example "id". The actions stay in
        /// the list, so a later call resolves all links again against the current configs.
        /// </summary>
        public virtual void AutoUpdateLinks(string keyName)
        {
            foreach (var updateAct in _autoLinksActions)
                updateAct(keyName);

        }

        #region Protected sapce

        /// <summary>
        /// Runs after the row loop: it stores the last sheet, then closes and releases the reader.
        /// _currentSheetName is kept.
        /// </summary>
        protected virtual void StopLoading()
        {

            ApplyCurrentSheetToConfig();

            if (_excelReader != null)
                _excelReader.Close();

            _excelReader = null;

            _currentSheetType = null;
        }

        /// <summary>
        /// Only non-empty lists under a known sheet name are stored, so the null rows gathered for
        /// an unmapped sheet are discarded.
        /// </summary>
        protected void ApplyCurrentSheetToConfig()
        {
            if (!string.IsNullOrEmpty(_currentSheetName) && _currentSheetConfigs.Count > 0)
                _configs[_currentSheetName] = _currentSheetConfigs.ToArray();
        }

        /// <summary>
        /// Called on a sheet's first row. With "#type:", that row names the type and the next row,
        /// read here, holds the column names. Otherwise the first row itself holds the column names
        /// and the type comes from _sheetToTypeAssociation. When neither applies it returns false
        /// and leaves no current type.
        /// </summary>
        protected virtual bool StartNewSheet()
        {
            string sheetName = _excelReader.Name;

            // Clearing name and type first means that, when this returns false, the sheet's rows
            // give null configs that are never stored.
            _currentSheetType = null;
            ApplyCurrentSheetToConfig();
            _currentSheetName = null;
            _currentSheetConfigs.Clear();

            string firstCell = _excelReader.GetString(0);

            if (!string.IsNullOrEmpty(firstCell) && firstCell.Contains("#type:"))
            {
                // Takes the text after the first colon, so "#type: MyGame.ItemCfg" gives
                // "MyGame.ItemCfg". Type.GetType needs an assembly-qualified name for types
                // outside the calling assembly and mscorlib.
                string typeName = firstCell.Substring(firstCell.IndexOf(':') + 1).Trim();
                var type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
                if (type == null)
                {
                    Debug.LogWarning(string.Format("Unknown type[{0}] in sheet[{1}]", typeName, sheetName));
                    return false;
                }
                _currentSheetName = sheetName;
                _currentSheetType = type;

                // Moves onto the header row, so field bindings read column names from it and it is
                // not turned into a config.
                _excelReader.Read();


            }
            else
            if (_sheetToTypeAssociation.ContainsKey(sheetName))
            {
                _currentSheetName = sheetName;
                _currentSheetType = _sheetToTypeAssociation[sheetName];
            }
            else
            {
                return false;
            }


            // Bindings are rebuilt for each sheet. Public fields of the type and of its base types
            // are filled. A field without a column keeps its default value.
            _columnsDataActions.Clear();

            FieldInfo[] typeFields = _currentSheetType.GetFields(BindingFlags.Public | BindingFlags.Instance);

            foreach (FieldInfo typeField in typeFields)
            {
                // Columns are matched against the current row, so this must run while the reader
                // sits on the header row.
                int columnIdx = GetColumnIdx(typeField.Name);
                if (columnIdx < 0)
                    Debug.LogWarning(string.Format("Sheet [{0}<{1}>] do not contain column for field [{2}<{3}>]", sheetName, _currentSheetType.Name, typeField.Name, typeField.FieldType.Name));
                else
                    _columnsDataActions.Add(CreateFieldDataAction(typeField, columnIdx));
            }

            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match against the current row's cells; the first matching column
        /// wins, and -1 means none.
        /// </summary>
        protected virtual int GetColumnIdx(string name)
        {
            for (int idx = 0; idx < _excelReader.FieldCount; idx++)
                if (_excelReader.GetString(idx) == name)
                    return idx;
            return -1;
        }

        /// <summary>
        /// Each ';'-separated part that fails to parse becomes 0, so "1;x;3" gives [1, 0, 3] and an
        /// empty line gives [0].
        /// </summary>
        protected virtual int[] ParseIntArray(string arrayLine)
        {
            string[] decimalStrArray = arrayLine.Split(';');
            int[] decimalArray = new int[decimalStrArray.Length];
            for (int i = 0; i < decimalStrArray.Length; i++)
            {
                int val = 0;
                int.TryParse(decimalStrArray[i], out val);
                decimalArray[i] = val;
            }
            return decimalArray;
        }

        /// <summary>
        /// Same rule as ParseIntArray; float.TryParse here uses the current culture's decimal
        /// separator.
        /// </summary>
        protected virtual float[] ParseFloatArray(string arrayLine)
        {
            string[] decimalStrArray = arrayLine.Split(';');
            float[] decimalArray = new float[decimalStrArray.Length];
            for (int i = 0; i < decimalStrArray.Length; i++)
            {
                float val = 0;
                float.TryParse(decimalStrArray[i], out val);
                decimalArray[i] = val;
            }
            return decimalArray;
        }

        /// <summary>
        /// Parts are read as integers and any non-zero value is true, so "1;0;2;true" gives [true,
        /// false, true, false].
        /// </summary>
        protected virtual bool[] ParseBoolArray(string arrayLine)
        {
            string[] decimalStrArray = arrayLine.Split(';');
            bool[] decimalArray = new bool[decimalStrArray.Length];
            for (int i = 0; i < decimalStrArray.Length; i++)
            {
                int val = 0;
                int.TryParse(decimalStrArray[i], out val);
                decimalArray[i] = val != 0;
            }
            return decimalArray;
        }


        /// <summary>
        /// Chooses a setter from the field type once per sheet. Each setter reads its cell when it
        /// is called, so it only works while the reader sits on the row being turned into a config.
        /// </summary>
        protected virtual Action<object> CreateFieldDataAction(FieldInfo field, int columnIdx)
        {
            var ftype = field.FieldType;
            if (ftype.IsArray)
            {
                // String arrays split the cell on ';'; element types other than string, int, float
                // and bool become deferred link lists.
                Type eftype = ftype.GetElementType();
                if (eftype == typeof(string))
                    return (obj) => field.SetValue(obj, _excelReader.GetString(columnIdx).Split(';'));
                else if (eftype == typeof(int))
                    return (obj) => field.SetValue(obj, ParseIntArray(_excelReader.GetString(columnIdx)));
                else if (eftype == typeof(float))
                    return (obj) => field.SetValue(obj, ParseFloatArray(_excelReader.GetString(columnIdx)));
                else if (eftype == typeof(bool))
                    return (obj) => field.SetValue(obj, ParseBoolArray(_excelReader.GetString(columnIdx)));
                else
                    return (obj) =>
                    {
                        // The cell text is captured now, while the reader is on this row; the
                        // lookup itself waits for AutoUpdateLinks, when the target configs may
                        // have been loaded.
                        string idsLine = _excelReader.GetString(columnIdx);
                        _autoLinksActions.Add((key) =>
                            {
                                field.SetValue(obj, GetConfigs(eftype, key, idsLine));
                            });
                    };
            }
            else
            {
                // Scalar setters. int fields take the cell's float value truncated, so 2.7 becomes
                // 2.
                if (ftype == typeof(string))
                    return (obj) => field.SetValue(obj, _excelReader.GetString(columnIdx));
                else if (ftype == typeof(int))
                    return (obj) => field.SetValue(obj, (int)_excelReader.GetFloat(columnIdx));
                else if (ftype == typeof(float))
                    return (obj) => field.SetValue(obj, _excelReader.GetFloat(columnIdx));
                else if (ftype == typeof(bool))
                    return (obj) => field.SetValue(obj, _excelReader.GetBoolean(columnIdx));
                else if (ftype.IsEnum)
                    return (obj) =>
                    {
                        string enumValStr = _excelReader.GetString(columnIdx);
                        // An empty cell leaves the enum at its default; Enum.Parse is
                        // case-sensitive and throws on unknown names, which CreateNextConfig
                        // catches and logs.
                        if (!string.IsNullOrEmpty(enumValStr))
                            field.SetValue(obj, Enum.Parse(ftype, enumValStr));
                    };
                else
                {
                    // A type with a public instance InitByString method is built with its
                    // parameterless constructor and initialised from the cell text.
                    MethodInfo initMethod = ftype.GetMethod("InitByString", BindingFlags.Instance | BindingFlags.Public);
                   
                    if (initMethod != null)
                        return (obj) =>
                        {
                            string initStr = _excelReader.GetString(columnIdx);
                            var customObj = Activator.CreateInstance(ftype);
                            initMethod.Invoke(customObj, new object[] { initStr });
                            field.SetValue(obj, customObj);
                        };

                    
                    // Any other type is treated as a link to another config named by the cell text
                    // and resolved later through GetConfig.
                    return (obj) =>
                    {
                        string id = _excelReader.GetString(columnIdx);
                        _autoLinksActions.Add((key) =>
                            {
                                field.SetValue(obj, GetConfig(ftype, key, id));
                            });
                    };

                }
            }
        }

        /// <summary>
        /// Creates one instance per row with the parameterless constructor; returns null while no
        /// sheet type is set.
        /// </summary>
        protected object CreateNextConfig()
        {
            if (_currentSheetType != null)
            {
                object newConfigObj = Activator.CreateInstance(_currentSheetType);
                foreach (var colAct in _columnsDataActions)
                {
                    // Each field is set inside its own try, so a bad cell only leaves that field
                    // at its default.
                    try
                    {
                        colAct(newConfigObj);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(string.Format("CreateNextConfig error while reading cfg type [{0}]  [{1}]", _currentSheetType.Name, e.Message));
                    }
                }
                return newConfigObj;
            }
            return null;
        }



        #endregion

        /// <summary>
        /// Removes configs of type T that fail the predicate and leaves other objects alone. A
        /// sheet is copied only when something is removed from it, and the new dictionary replaces
        /// _configs after the loop because _configs cannot change while it is being enumerated. A
        /// sheet whose configs are all removed stays as an empty array, which the queries skip.
        /// </summary>
        public void Validate<T>(Predicate<T> validationPredicate) where T : class
        {
            
            Dictionary<string, object[]> validatedObjectsLists = null;
            foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
            {
                List<object> sheetCfgs = null;
                foreach(object cfgObj in sheetTocconfigs.Value){
                    var typedCfgObj = cfgObj as T;
                    if(typedCfgObj != null && !validationPredicate(typedCfgObj)){
                        if(sheetCfgs == null)
                            sheetCfgs = new List<object>(sheetTocconfigs.Value);
                        sheetCfgs.Remove(typedCfgObj);
                    }
                }
                if(sheetCfgs != null)
                {
                    if (validatedObjectsLists == null)
                        validatedObjectsLists = new Dictionary<string, object[]>(_configs);
                    validatedObjectsLists[sheetTocconfigs.Key] = sheetCfgs.ToArray();
                }
            }

            if(validatedObjectsLists != null)
            {
                _configs = validatedObjectsLists;
            }

        }

        /// <summary>
        /// Formats a field value. Primitives and enums use ToString, and primitive arrays come out
        /// as "[1;2;]". Arrays of other objects list their id values, as in "[ItemCfg[] a;b;]", and
        /// a single object shows its id field as "[ItemCfg id=a]" or just "a".
        /// </summary>
        static string PrintValueOrId(object obj, string idFieldName, bool printUserType)
        {
            if(obj == null)
                return "<null>";
            if(obj is int || obj is string || obj is bool || obj is float || obj is Enum){
                return obj.ToString();
            }

            var objType = obj.GetType();
            if(objType.IsArray){
                Type arrElemType = objType.GetElementType();
                if(arrElemType == typeof(int) || arrElemType == typeof(float)
                                  || arrElemType == typeof(bool) || arrElemType == typeof(string))
                {
                    
                    StringBuilder arrSb = new StringBuilder();
                    var arr = obj as Array;
                    for(int i = 0; i < arr.GetLength(0); i++)
                    {
                        object arrItem = arr.GetValue(i);
                        if (arrItem == null)
                            arrSb.Append("<null>;");
                        else
                            arrSb.AppendFormat("{0};", arrItem.ToString());
                    }
                    return string.Format("[{0}]", arrSb.ToString());
                    
                }
                
                var idKeyField = arrElemType.GetField(idFieldName);
                
                StringBuilder sb = new StringBuilder();
                var arrObj = obj as Array;
                for(int i = 0; i < arrObj.GetLength(0); i++)
                {
                    object cgfObj = arrObj.GetValue(i);
                    if (cgfObj == null)
                        sb.Append("<null>;");
                    else{
                        // Items without the id field are shown by their ToString.
                        var id = idKeyField != null ? idKeyField.GetValue(cgfObj) : cgfObj;
                        if (id == null)
                            sb.Append("<null>;");
                         else
                            sb.AppendFormat("{0};", id.ToString());
                    }
                }
                
                return string.Format("[{0} {1}]", printUserType ? objType.Name : string.Empty, sb.ToString());
            }
            
            {
                var idKeyField = objType.GetField(idFieldName);
                if(idKeyField != null){
                    var id = idKeyField.GetValue(obj);
                    string idStr = id != null ? id.ToString() : "<null>";
                    if(printUserType)
                        return string.Format("[{0} id={1}]", objType.Name, idStr);
                    return idStr;
                        
                }
            }
            
            // Objects without the id field fall back to their ToString in brackets.
            return string.Format("[{0}]", obj.ToString());            
        }


        /// <summary>
        /// Prints only fields declared on the object's own type, with the id field first, as in
        /// "{[ItemCfg] id=a; price=5; }".
        /// </summary>
        public static string PrintObjectFields(object obj, string idFieldName)
        {
            if(obj == null)
                return "{null}";
            
            var objType = obj.GetType();
            var fields = objType.GetFields(BindingFlags.Public | BindingFlags.Instance| BindingFlags.DeclaredOnly);
            
            StringBuilder sb = new StringBuilder();
            foreach(var fi in fields){
                if(fi.Name == idFieldName){
                    
                    sb.AppendFormat("{0}={1}; ", fi.Name, PrintValueOrId(fi.GetValue(obj), idFieldName, true));
                    break;
                }
            }
            foreach(var fi in fields){
                if(fi.Name != idFieldName){
                    
                    sb.AppendFormat("{0}={1}; ", fi.Name, PrintValueOrId(fi.GetValue(obj), idFieldName, true));
                }
            }
            return string.Format("{{[{0}] {1} }}", objType.Name, sb.ToString());
        }
        
        /// <summary>
        /// Null or empty input gives "{\n}"; otherwise each object goes on its own tab-indented
        /// line.
        /// </summary>
        public static string PrintObjects(object[] objs, string idFieldName)
        {
            if(objs == null || objs.Length <= 0)
                return "{\n}";
            StringBuilder sb = new System.Text.StringBuilder();
            foreach(var obj in objs)
                sb.AppendFormat("\t{0}\n ", PrintObjectFields(obj, idFieldName));            
            return string.Format("{{\n{0}\n}}", sb.ToString());
        }
        
        /// <summary>
        /// Lists each stored sheet name followed by its configs.
        /// </summary>
        public string PrintConfigsData(string idFieldName)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object[]> sheetTocconfigs in _configs)
            {
                sb.AppendFormat("{0}\n{1}\n\n", sheetTocconfigs.Key, PrintObjects(sheetTocconfigs.Value, idFieldName));
            }
            return sb.ToString();
        }
    }
}
