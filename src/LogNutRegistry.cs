/*
 * Reads and writes LogNut's settings as Windows registry values under one base key, through a
 * single shared instance created on first use. Every path is built by putting the caller's subkey
 * after BaseKeyPath, and every access goes through the hive in _hiveKey. So IsSpecificToUser and
 * IsUsing32BitRegistry decide where all later reads and writes land, and should be set before
 * other calls. Typed getters open keys read-only and return the caller's default when a key or
 * value is missing, while setters create keys as needed. Null or empty values are stored as the
 * absence of a value, which is how the nullable properties read back null. Per-logger settings
 * live under a Loggers subkey, one subkey per logger name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using CsLib;

namespace LogNut
  {
  /// <summary>
  /// Consists of methods for getting and setting Windows registry entries for LogNut in which default values such as log output path are stored.
  /// </summary>
  /// <remarks>
  /// Values are kept under either the current-user or the local-machine hive, and on 64-bit processes
  /// optionally under the Wow6432Node of the 32-bit registry view.
  /// </remarks>
  public class LogNutRegistry
    {
    // settings:

    private const string _nameToUseForNamelessLogger = "defaultLogger";

    /// <summary>
    /// Cached monitor method for the viewer. 0 also means "not yet read", so a stored 0 is read
    /// from the registry again on every get.
    /// </summary>
    private int _viewerMonitorMethod = 0;
    /// <summary>
    /// Cached name of the logger the viewer shows. Null or empty means not yet read.
    /// </summary>
    private string _viewingWhatLogger;

    /// <summary>
    /// Only has an effect in 64-bit processes, where it makes BaseKeyPath point into the
    /// Wow6432Node view.
    /// </summary>
    private Boolean _isUsing32BitRegistry = true;


    /// <summary>
    /// Created on first access. The per-logger Get/Set helpers below go through this instance
    /// rather than through this, so hive and view choices made on it apply to them too.
    /// </summary>
    public static LogNutRegistry The
      {
      get
        {
        if (_theLogNutRegistry == null)
          {
          _theLogNutRegistry = new LogNutRegistry();
          }

        return _theLogNutRegistry;
        }
      }
    private static LogNutRegistry _theLogNutRegistry;


    /// <summary>
    /// Private, so outside code can only get the instance through The. It starts on the
    /// current-user hive with the 32-bit view selected.
    /// </summary>
    private LogNutRegistry()
      {
      IsUsing32BitRegistry = true;
      IsSpecificToUser = true;
      }


    /// <summary>
    /// Every other path in this class starts with this string, so changing IsUsing32BitRegistry
    /// moves all reads and writes at once. In a 32-bit process the flag has no effect and the plain
    /// path is returned.
    /// </summary>
    public string BaseKeyPath
      {
      get
        {
        // in 64-bit processes that use the 32-bit registry, look under the Wow6432Node.
        if (System.Environment.Is64BitProcess && _isUsing32BitRegistry)
          {
          return @"Software\Wow6432Node\IxmeZo\K-FrameMenu\LogNut";
          }


        return @"Software\IxmeZo\K-FrameMenu\LogNut";
        }
      }


    /// <summary>
    /// Deletes only when the key exists, so a missing key is quietly ignored.
    /// RegistryKey.DeleteSubKey throws if the key still has subkeys of its own, so those must be
    /// removed first.
    /// </summary>
    public void DeleteKey(string subkeyPath)
      {
      if (IsKeyPresentUnderBasePath(subkeyPath))
        {
        string keyPath = BaseKeyPath + @"\" + subkeyPath;
        _hiveKey.DeleteSubKey(keyPath);
        }
      }



    /// <summary>
    /// Ensures that the subkey under the base key in the Windows registry
    /// exists, creating it there if necessary, or if includingForWriteAccess is true 
    /// always calling CreateSubKey for it.
    /// </summary>
    /// <param name="subkeyUnderBasekeyPath"></param>
    /// <param name="includingForWriteAccess"></param>
    public bool EnsureExists(string subkeyUnderBasekeyPath, bool includingForWriteAccess = false)
      {
      bool result = false;

      RegistryKey subkeyKey = null;

      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.

      try
        {
        String expandedSubkeyPath = BaseKeyPath + @"\" + subkeyUnderBasekeyPath;

        // CreateSubKey both creates a missing key and opens an existing one for writing, so this
        // branch always yields write access.
        if (includingForWriteAccess)
          {
          subkeyKey = _hiveKey.CreateSubKey(expandedSubkeyPath);

          }
        else
          {
          // OpenSubKey opens read-only and returns null when the key is missing, and that null
          // triggers the create below.
          subkeyKey = _hiveKey.OpenSubKey(expandedSubkeyPath);

          if (subkeyKey == null)
            {
            subkeyKey = _hiveKey.CreateSubKey(expandedSubkeyPath);
            }
          }

        // Null here means neither the open nor the create produced a key. The failure is only
        // written to the console, and false is returned.
        if (subkeyKey == null)
          {
          Console.WriteLine("in LogNutRegistry.EnsureExists(" + subkeyUnderBasekeyPath + "), CreateSubKey returned null.");

          }
        else
          {
          result = true;
          }

        }
      catch (Exception exc)
        {
        // Exceptions, such as denied access, are swallowed, and the caller only sees false.
        Console.WriteLine(exc.GetType() + " in LogNutRegistry.EnsureExists(" + subkeyUnderBasekeyPath + "): " + exc.Message);
        }
      finally
        {
        // The handle is only used to prove that the key exists, so it is released on every path,
        // including after an exception.
        if (subkeyKey != null)
          {
          subkeyKey.Close();
          subkeyKey.Dispose();
          }
        }

      return result;
      }


    /// <summary>
    /// Same open-or-create logic as EnsureExists, applied to the base key itself. It returns true
    /// once a handle to it was obtained.
    /// </summary>
    public bool EnsureBaseKeyPathExists(Boolean includingForWriteAccess = false)
      {
      bool result = false;
      RegistryKey subkeyKey = null;

      try
        {
        // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
        if (includingForWriteAccess)
          {
          subkeyKey = _hiveKey.CreateSubKey(BaseKeyPath);

          }
        else
          {
          subkeyKey = _hiveKey.OpenSubKey(BaseKeyPath);

          if (subkeyKey == null)
            {
            subkeyKey = _hiveKey.CreateSubKey(BaseKeyPath);
            }
          }

        if (subkeyKey == null)
          {
          Console.WriteLine("in LogNutRegistry.EnsureBaseKeyPathExists(with BaseKeyPath=" + BaseKeyPath + "), CreateSubKey returned null.");

          }
        else
          {
          result = true;
          }

        }
      catch (Exception exc)
        {
        Console.WriteLine(exc.GetType() + " in LogNutRegistry.EnsureBaseKeyPathExists(with BaseKeyPath=" + BaseKeyPath + "): " + exc.Message);
        }
      finally
        {
        if (subkeyKey != null)
          {
          subkeyKey.Close();
          subkeyKey.Dispose();
          }
        }

      return result;
      }


    /// <summary>
    /// Reads from the base key, or from the given subkey under it. A missing key and a missing
    /// value both yield stringDefaultValue. The cast expects a string-typed registry value.
    /// </summary>
    public string GetString(string valueName, string stringDefaultValue, string subkeyPath = null)
      {
      string result = stringDefaultValue;
      string expandedSubkeyPath; 
      // A null subkeyPath means the base key itself. An empty string would instead give a path
      // ending in a backslash.
      if (subkeyPath == null)
        {
        expandedSubkeyPath = BaseKeyPath;
        }
      else
        {
        expandedSubkeyPath = BaseKeyPath + @"\" + subkeyPath;
        }

      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
      using (RegistryKey subkeyKey = _hiveKey.OpenSubKey(expandedSubkeyPath))
        {
        if (subkeyKey != null)
          {
          // GetValue returns the supplied default when the value name is absent, so the default
          // comes back unchanged.
          result = (string)subkeyKey.GetValue(valueName, stringDefaultValue);
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.GetString(" + valueName + ",," + subkeyPath.AsNonNullString() + "), access failed so returning the default value.");
          }
        }

      return result;
      }


    /// <summary>
    /// Same lookup as GetString. The cast to int needs a DWORD value, so a number stored as text or
    /// as a QWORD throws here instead of falling back to the default.
    /// </summary>
    public int GetInteger(string valueName, int integerDefaultValue, string subkeyPath = null)
      {
      int result = integerDefaultValue;

      string expandedSubkeyPath;
      if (subkeyPath == null)
        {
        expandedSubkeyPath = BaseKeyPath;
        }
      else
        {
        expandedSubkeyPath = BaseKeyPath + @"\" + subkeyPath;
        }


      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
      using (RegistryKey subkeyKey = _hiveKey.OpenSubKey(expandedSubkeyPath))
        {
        if (subkeyKey != null)
          {
          result = (int)subkeyKey.GetValue(valueName, integerDefaultValue);
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.GetInteger(" + valueName + ",," + subkeyPath.AsNonNullString() + "), access failed so returning the default value.");
          }
        }

      return result;
      }


    /// <summary>
    /// The cast to Int64 needs a QWORD value, as SetValueInt64 writes. A boxed DWORD does not unbox
    /// to Int64.
    /// </summary>
    public Int64 GetInt64(string valueName, Int64 int64DefaultValue, string subkeyPath = null)
      {
      Int64 result = int64DefaultValue;

      string expandedSubkeyPath;
      if (subkeyPath == null)
        {
        expandedSubkeyPath = BaseKeyPath;
        }
      else
        {
        expandedSubkeyPath = BaseKeyPath + @"\" + subkeyPath;
        }


      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
      using (RegistryKey subkeyKey = _hiveKey.OpenSubKey(expandedSubkeyPath))
        {
        if (subkeyKey != null)
          {
          result = (Int64)subkeyKey.GetValue(valueName, int64DefaultValue);
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.GetInt64(" + subkeyPath + ", " + valueName + ",), access failed so returning the default value.");
          }
        }

      return result;
      }


    /// <summary>
    /// Returns false provided the read integer value is zero, else returns true.
    /// </summary>
    /// <param name="valueName"></param>
    /// <param name="booleanDefaultValue"></param>
    /// <param name="subkeyPath"></param>
    /// <returns></returns>
    public Boolean GetBoolean(string valueName, Boolean booleanDefaultValue, string subkeyPath = null)
      {
      // The default becomes 1 or 0 so that GetInteger can hand it back unchanged when nothing is
      // stored. Any nonzero stored integer, such as 2, reads as true.
      int b4 = booleanDefaultValue ? 1 : 0;
      int red = GetInteger(valueName, b4, subkeyPath);
      if (red == 0)
        {
        return false;
        }

      return true;
      }


    /// <summary>
    /// The default's numeric form is passed to GetValue, so a missing value converts back to the
    /// same TriStateBoolean as the default. A stored DWORD is turned back into a TriStateBoolean by
    /// From(int).
    /// </summary>
    protected TriStateBoolean GetTriStateBoolean(string valueName, Boolean? defaultValue, string subkeyPath = null)
      {
      TriStateBoolean result = TriStateBoolean.From(defaultValue);
      int i0 = result.NumericValue;

      // OpenSubkeyUnderBasekey always appends a separator and subkeyPath to BaseKeyPath, even when
      // subkeyPath is null.
      using (RegistryKey rkTriStateKey = OpenSubkeyUnderBasekey(subkeyPath))
        {
        if (rkTriStateKey != null)
          {
          int i = (int)rkTriStateKey.GetValue(valueName, i0); // i gets i0 if "valueName" not found at rkTriStateKey
          result = TriStateBoolean.From(i);
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.GetTriStateBoolean(" + valueName + ",), access failed so returning the default value.");
          }
        }

      return result;
      }


    /// <summary>
    /// Returns null, not an empty array, when the key is missing. Callers such as LoggerNames must
    /// check for null.
    /// </summary>
    public string[] GetSubKeyNames(string subkeyName = null)
      {
      string[] result = null;

      string expandedKeyName;
      if (subkeyName == null)
        {
        expandedKeyName = BaseKeyPath;
        }
      else
        {
        expandedKeyName = BaseKeyPath + @"\" + subkeyName;
        }


      using (RegistryKey hiveKey = _hiveKey.OpenSubKey(expandedKeyName))
        {
        if (hiveKey != null)
          {
          result = hiveKey.GetSubKeyNames();
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.GetSubKeyNames, hivekey " + _hiveKey.ToString() + ", keyPath = " + expandedKeyName + ", not found.");
          }
        }

      return result;
      }


    /// <summary>
    /// Like GetSubKeyNames, this returns null when the key is missing.
    /// </summary>
    public string[] GetValueNames(string subkeyName = null)
      {
      string[] result = null;

      string expandedKeyName;
      if (subkeyName == null)
        {
        expandedKeyName = BaseKeyPath;
        }
      else
        {
        expandedKeyName = BaseKeyPath + @"\" + subkeyName;
        }


      using (RegistryKey subkey = _hiveKey.OpenSubKey(expandedKeyName))
        {
        if (subkey != null)
          {
          result = subkey.GetValueNames();
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.GetValueNames(" + expandedKeyName.AsNonNullString() + "), not found.");
          }
        }


      return result;
      }


    /// <summary>
    /// A null, empty or whitespace path checks the base key itself. Any other path is taken
    /// relative to the base key, with backslashes between levels. Exceptions give false.
    /// </summary>
    public Boolean IsKeyPresentUnderBasePath(string subkeyPath = null) // example: Loggers\\logger2".
      {
      Boolean result = false;

      RegistryKey hiveKey = null; 

      try
        {    
        if (String.IsNullOrWhiteSpace(subkeyPath))
          {
          hiveKey = _hiveKey.OpenSubKey(BaseKeyPath);
          }
        else
          {
          hiveKey = OpenSubkeyUnderBasekey(subkeyPath);
          }

        if (hiveKey != null)
          {
          result = true;
          }
        }
      catch (Exception e)
        {
        Console.WriteLine(e.GetType() + " in IsKeyPresentUnderBasePath(" + subkeyPath + ": " + e.Message);
        }
      finally
        {
        if (hiveKey != null)
          {
          // Disposed because the key was opened only to test that it exists.
          hiveKey.Dispose();
          }
        }

      return result;
      }



    /// <summary>
    /// Looks only at values directly on the base key, not in any subkey. The match uses
    /// string.Equals, which is ordinal and case-sensitive.
    /// </summary>
    public Boolean IsValuePresentUnderBasePath(string registryValue)
      {
      Boolean result = false;

      RegistryKey hiveKey = null;

      try
        {
        hiveKey = _hiveKey.OpenSubKey(BaseKeyPath);

        if (hiveKey != null)
          {
          string[] valueNames = hiveKey.GetValueNames();
          if (valueNames != null)
            {
            foreach (string valueName in valueNames)
              {
              if (valueName.Equals(registryValue))
                {
                result = true;
                break;
                }
              }
            }
          }
        }
      catch (Exception e)
        {
        Console.WriteLine(e.GetType() + " in IsValuePresentUnderBasePath(" + registryValue + ": " + e.Message);
        }
      finally
        {
        if (hiveKey != null)
          {
          hiveKey.Dispose();
          }
        }

      return result;
      }


    /// <summary>
    /// Unlike the public getters, this does not treat a null subkeyPath as the base key.
    /// </summary>
    private RegistryKey OpenSubkeyUnderBasekey(string subkeyPath)
      {
      string keyPath = BaseKeyPath + @"\" + subkeyPath;
      return _hiveKey.OpenSubKey(keyPath);
      }


    /// <summary>
    /// CreateSubKey returns a writable key and creates any missing keys along the path. DeleteValue
    /// uses it because deleting needs write access.
    /// </summary>
    private RegistryKey CreateSubkeyUnderBasekey(string subkeyPath)
      {
      string keyPath = BaseKeyPath + @"\" + subkeyPath;
      return _hiveKey.CreateSubKey(keyPath);
      }


    /// <summary>
    /// Creates a key two levels under the base key, for example Loggers\ followed by a logger name,
    /// and then releases the handle. Nothing is written into the key, and exceptions are only
    /// logged.
    /// </summary>
    public void SetKey(string subkeyName, string subkeyNameUnderThat)
      {
      RegistryKey subkey = null;

      try
        {
        string thisKeyPath = BaseKeyPath + @"\" + subkeyName + @"\" + subkeyNameUnderThat;

        subkey = _hiveKey.CreateSubKey(thisKeyPath);
        }
      catch (Exception exc)
        {
        Console.WriteLine(exc.GetType() + " in LogNutRegistry.SetKey(" + subkeyName + "," + subkeyNameUnderThat + "): " + exc.Message);
        }
      finally
        {
        if (subkey != null)
          {
          subkey.Dispose();
          subkey = null;
          }
        }
      }


    /// <summary>
    /// Booleans are stored as DWORD 1 or 0, which GetBoolean reads back.
    /// </summary>
    public void SetValue(string valueName, Boolean booleanValue, string subkeyPath = null)
      {
      int intValue = booleanValue ? 1 : 0;
      SetValue(valueName, intValue, subkeyPath);
      }


    /// <summary>
    /// A TriStateBoolean without a value is stored as the absence of valueName. The nullable
    /// getters pass a null default, so they read it back as null.
    /// </summary>
    public void SetValue(string valueName, TriStateBoolean value, string subkeyName = null)
      {
      if (value.HasValue)
        {
        SetValue(valueName, value.NumericValue, subkeyName);
        }
      else
        {
        DeleteValue(valueName, subkeyName);
        }
      }


    /// <summary>
    /// Writes a DWORD, first creating the base key or subkey if needed. If the create fails, this
    /// is logged rather than thrown.
    /// </summary>
    public void SetValue(string valueName, Int32 integerValue, string subkeyPath = null) // example: Loggers\\logger2".
      {
      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
      string expandedSubkeyPath;
      if (subkeyPath == null)
        {
        expandedSubkeyPath = BaseKeyPath;
        }
      else
        {
        expandedSubkeyPath = BaseKeyPath + @"\" + subkeyPath;
        }

      using (RegistryKey subkeyKey = _hiveKey.CreateSubKey(expandedSubkeyPath))
        {
        if (subkeyKey != null)
          {
          subkeyKey.SetValue(valueName, integerValue);
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.SetValue(" + valueName + "," + integerValue +"," + subkeyPath.AsNonNullString() + "), CreateSubKey of " + expandedSubkeyPath +" failed!");
          }
        }
      }


    /// <summary>
    /// The value is written as a QWORD so that GetInt64's cast to Int64 succeeds.
    /// </summary>
    public void SetValueInt64(string valueName, Int64 integerValue, string subkeyPath = null) // example: Loggers\\logger2".
      {
      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
      string expandedSubkeyPath;
      if (subkeyPath == null)
        {
        expandedSubkeyPath = BaseKeyPath;
        }
      else
        {
        expandedSubkeyPath = BaseKeyPath + @"\" + subkeyPath;
        }

      using (RegistryKey subkeyKey = _hiveKey.CreateSubKey(expandedSubkeyPath))
        {
        if (subkeyKey != null)
          {
          subkeyKey.SetValue(valueName, integerValue, RegistryValueKind.QWord);
          }
        else
          {
          Console.WriteLine("in LogNutRegistry.SetValueInt64(" + valueName + "," + integerValue + "," + subkeyPath.AsNonNullString() + "), CreateSubKey of " + expandedSubkeyPath + " failed!");
          }
        }
      }


    /// <summary>
    /// Stored as text through ToString, which follows the current culture, so 1.5 may be written as
    /// "1,5" under some cultures.
    /// </summary>
    public void SetValue(string valueName, double numericValue, string subkeyPath = null)
      {
      var stringValue = numericValue.ToString();
      SetValue(valueName, stringValue, subkeyPath);
      }


    /// <summary>
    /// Null, empty or whitespace-only text deletes the value instead of writing it, and GetString
    /// then returns its default.
    /// </summary>
    public void SetValue(string valueName, string stringValue, string subkeyPath = null)
      {
      if (String.IsNullOrWhiteSpace(stringValue))
        {
        // an empty value is represented by deleting the registry entry for "valueName".
        DeleteValue(valueName, subkeyPath);
        return;
        }

      string expandedSubkeyPath;
      if (subkeyPath == null)
        {
        expandedSubkeyPath = BaseKeyPath;
        }
      else
        {
        expandedSubkeyPath = BaseKeyPath + @"\" + subkeyPath;
        }

      // respect 32-bit or 64-bit registry selection by always specifying BaseKeyPath.
        using (RegistryKey subkeyKey = _hiveKey.CreateSubKey(expandedSubkeyPath))
        {
        subkeyKey.SetValue(valueName, stringValue);
        }
      }


    /// <summary>
    /// Deletes from the Windows registry the LogNut value 
    /// named " valueName" at the key at " subkeyName", whose " subkeyName" must be a subkey of the base key.
    /// </summary>
    /// <param name="valueName"></param>
    /// <param name="subkeyName"></param>
    public void DeleteValue(String valueName, String subkeyName = null)
      {
      // Keys are opened with CreateSubKey because deleting a value needs a writable handle, and
      // this also creates the key if it was absent. The false argument makes a missing value a
      // no-op instead of an exception.
      if (subkeyName == null)
        {
        using (RegistryKey key = _hiveKey.CreateSubKey(BaseKeyPath))
          {
          if (key != null)
            {
            key.DeleteValue(valueName, false);
            }
          }
        }
      else
        {
        using (RegistryKey key = CreateSubkeyUnderBasekey(subkeyName))
          {
          if (key != null)
            {
            key.DeleteValue(valueName, false); // throws ArgumentException when valueName == null.
            }
          }
        }
      }


    /// <summary>
    /// Ensures that the base key and its "Loggers" subkey exist in the Windows registry,
    /// creating them there if necessary.
    /// </summary>
    public void EnsureLogNutRegistryTreeExists()
      {
      // The read-only open is tried first, so an existing tree is left as it is and only missing
      // keys are created.
      EnsureBaseKeyPathExists(false);
      EnsureExists(@"Loggers", false);
      }

    #region Get and Set Logger specific values

    /// <summary>
    /// Adds the given logger under the "Loggers" key, or if a logger of that name is already there,
    /// updates its source host and file output path.
    /// </summary>
    /// <param name="logger"></param>
    /// <returns>true if the logger was already present</returns>
    public bool AddLogger(Logger logger)
      {
      // A logger with no name, or with only whitespace, is stored under the fixed default name, so
      // all such loggers share one subkey.
      string loggerName = logger.Name;
      if (String.IsNullOrWhiteSpace(loggerName))
        {
        loggerName = _nameToUseForNamelessLogger;
        }

      string subkeyPath = @"Loggers\" + loggerName;

      // Registry key names are case-insensitive, so existing names are matched while ignoring
      // case. A match only refreshes the host and output path, and leaves the size limits and
      // WhenAdded untouched.
      string[] existingLoggerNames = LoggerNames;
      if (existingLoggerNames != null)
        {
        foreach (string existingName in existingLoggerNames)
          {
          if (loggerName.Equals(existingName, StringComparison.InvariantCultureIgnoreCase))
            {
            SetValue("SourceHost", logger.SourceHostName, subkeyPath);
            SetValue("FileOutputPath", logger.FileOutputPath, subkeyPath);
            return true;
            }
          }
        }

      // A new logger gets its key, its host and path, the current LogManager size limits as text,
      // and a timestamp. An empty host or path is not written, because SetValue(string) deletes
      // empty values.
      SetKey(@"Loggers", loggerName);
      SetValue("SourceHost", logger.SourceHostName, subkeyPath);
      SetValue("FileOutputPath", logger.FileOutputPath, subkeyPath);
      SetValue("MaximumFileSize", LogManager.MaximumFileSize.ToString(), subkeyPath);
      SetValue("MaxSizeRollBackups", LogManager.MaxSizeRollBackups.ToString(), subkeyPath);

      // The timestamp has no fractions of a second and uses the format that LogRecord.GetTimeStamp
      // produces.
      string whenAdded = LogRecord.GetTimeStamp(DateTime.Now, false);
      SetValue("WhenAdded", whenAdded, subkeyPath);

      return false;
      }

    /// <summary>
    /// Gets the specified file output path for Logger.
    /// </summary>
    /// <param name="loggerName"></param>
    /// <returns></returns>
    public string GetFileOutputPathForLogger(string loggerName)
      {
      // Returns an empty string when either the logger's key or its value is missing.
      string valueName = "FileOutputPath";
      string defaultValue = string.Empty;

      string subkeyPath = @"Loggers\" + loggerName;

      var result = LogNutRegistry.The.GetString(valueName, defaultValue, subkeyPath);

      return result;
      }

    /// <summary>
    /// An empty or whitespace path deletes the stored value rather than writing it.
    /// </summary>
    public void SetFileOutputPathForLogger(string loggerName, string fileOutputPath)
      {
      string valueName = "FileOutputPath";
      var value = fileOutputPath;

      string subkeyPath = @"Loggers\" + loggerName;
      LogNutRegistry.The.SetValue(valueName, value, subkeyPath);
      }


    /// <summary>
    /// False when no IsWatching value is stored. The value is kept as DWORD 1 or 0.
    /// </summary>
    public bool GetIsWatchingForLogger(string loggerName)
      {
      string valueName = "IsWatching";
      Boolean defaultValue = false;

      string subkeyPath = @"Loggers\" + loggerName;

      var result = LogNutRegistry.The.GetBoolean(valueName, defaultValue, subkeyPath);

      return result;
      }


    public void SetIsWatchingForLogger(string loggerName, bool isWatching)
      {
      string valueName = "IsWatching";
      var value = isWatching;

      string subkeyPath = @"Loggers\" + loggerName;
      LogNutRegistry.The.SetValue(valueName, value, subkeyPath);
      }

    /// <summary>
    /// Null when the Loggers key does not exist.
    /// </summary>
    public string[] LoggerNames
      {
      get
        {
        var regKeyLoggers = GetSubKeyNames(@"Loggers");
        if (regKeyLoggers != null)
          {
          // Skips any subkey whose name contains "New Key #", the name the Windows registry editor
          // gives a key it has just created and not yet renamed.
          IEnumerable<string> result = from x in regKeyLoggers
                                       where
                                           x.IndexOf("New Key #") == -1
                                       select x;

          return result.ToArray();
          }

        return null;
        }
      }


    /// <summary>
    /// Kept under the Viewer subkey and cached in _viewerMonitorMethod.
    /// </summary>
    public int ViewerMonitorMethod
      {
      get
        {
        // 0 is both the default and the not-yet-read marker. So when the stored value is 0 or
        // absent, each get reads the registry again.
        if (_viewerMonitorMethod == 0)
          {
          this._viewerMonitorMethod = GetInteger("MonitorMethod", 0, "Viewer");
          }
        return _viewerMonitorMethod;
        }

      set
        {
        // Writes only when the value differs from the cache, so setting the same value again does
        // not touch the registry.
        if (value != _viewerMonitorMethod)
          {
          _viewerMonitorMethod = value;
          SetValue("MonitorMethod", value, "Viewer");
          }
        }
      }

    public string ViewingWhatLogger
      {
      get
        {
        // Empty means not yet read, so when no value is stored the registry is read again on each
        // get.
        if (string.IsNullOrEmpty(_viewingWhatLogger))
          {
          this._viewingWhatLogger = GetString("CurrentLogger", string.Empty, "Viewer");
          }

        return _viewingWhatLogger;
        }

      set
        {
        // Setting null or empty deletes the stored value, through SetValue(string).
        if (value != _viewingWhatLogger)
          {
          this._viewingWhatLogger = value;
          SetValue("CurrentLogger", value, "Viewer");
          }
        }
      }

    #endregion Get and Set Logger specific values

    #region Get and Set values relatiing to LogNut generally

    /// <summary>
    /// Gets the source host name stored for the given logger.
    /// </summary>
    public string GetSourceHostForLogger(string loggerName)
      {
      // An empty string is returned when nothing is stored for this logger.
      string valueName = "SourceHost";
      string defaultValue = string.Empty;

      string subkeyPath = @"Loggers\" + loggerName;

      var result = LogNutRegistry.The.GetString(valueName, defaultValue, subkeyPath);

      return result;
      }

    /// <summary>
    /// An empty or whitespace host name deletes the stored value.
    /// </summary>
    public void SetSourceHostForLogger(string loggerName, string sourceHostName)
      {
      string valueName = "SourceHost";
      var value = sourceHostName;

      string subkeyPath = @"Loggers\" + loggerName;
      LogNutRegistry.The.SetValue(valueName, value, subkeyPath);
      }



    /// <summary>
    /// Gets or sets whether sound audio announcements to the currently selected audio device will occur.
    /// </summary>
    public bool? IsAudioOutputEnabled
      {
      // A missing value reads as null. Setting null deletes the value, because
      // SetValue(TriStateBoolean) removes values that have no HasValue.
      get
        {
        const string valueName = "IsAudioOutputEnabled";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsAudioOutputEnabled";
        var value2 = TriStateBoolean.From(value);
        SetValue(valueName, value2);
        }
      }


    /// <summary>
    /// Gets or sets whether sound audio announcements to the currently selected audio device will occur for logger messages emitted at the debug level.
    /// </summary>
    public bool? IsAudioOutputEnabledForDebug
      {
      // Same tri-state pattern as IsAudioOutputEnabled, stored at the base key under its own value
      // name.
      get
        {
        const string valueName = "IsAudioOutputEnabledForDebug";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsAudioOutputEnabledForDebug";
        var value2 = TriStateBoolean.From(value);
        SetValue(valueName, value2);
        }
      }


    /// <summary>
    /// Gets or sets whether logging is enabled; null when no value is stored in the registry.
    /// </summary>
    public bool? IsLoggingEnabled
      {
      // Null means nothing is stored, which lets callers tell "not configured" apart from an
      // explicit false.
      get
        {
        const string valueName = "IsLoggingEnabled";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsLoggingEnabled";
        var value2 = TriStateBoolean.From(value);
        SetValue(valueName, value2);
        }
      }


    /// <summary>
    /// Null when no IsDebugEnabled value is stored at the base key.
    /// </summary>
    public bool? GetIsDebugEnabled()
      {
      const string valueName = "IsDebugEnabled";
      return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
      }

    /// <summary>
    /// Passing null removes the value and restores the unset state.
    /// </summary>
    public void SetIsDebugEnabled(bool? value)
      {
      const string valueName = "IsDebugEnabled";
      var value2 = TriStateBoolean.From(value);
      SetValue(valueName, value2);
      }


    public bool? GetIsErrorEnabled()
      {
      const string valueName = "IsErrorEnabled";
      return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
      }

    public void SetIsErrorEnabled(bool? value)
      {
      const string valueName = "IsErrorEnabled";
      var value2 = TriStateBoolean.From(value);
      SetValue(valueName, value2);
      }


    /// <summary>
    /// Gets or sets the default file output folder used when logging; setting it to empty or to the default value removes it from the registry.
    /// </summary>
    public string DefaultFileOutputFolder
      {
      // Returns empty when nothing is stored, not LogManager's default folder.
      get
        {
        string valueName = "DefaultFileOutputFolder";
        string stringDefaultValue = string.Empty; // default to no file being output.
        string result = GetString(valueName, stringDefaultValue);
        return result;
        }

      set
        {
        // Whitespace-only input counts as empty. The comparison with LogManager's default is exact
        // and case-sensitive.
        if (string.IsNullOrWhiteSpace(value) || value.Equals(LogManager.DefaultValueOfDefaultFileOutputFolder))
          {
          DeleteValue("DefaultFileOutputFolder");
          }
        else
          {
          string valueName = "DefaultFileOutputFolder";
          string stringValue = value;
          SetValue(valueName, stringValue);
          }
        }
      }


    /// <summary>
    /// The file rolling mode
    /// </summary>
    public RollingMode? FileRollingMode
      {
      // The stored text is compared with each enum name exactly and with case. So "once", a
      // numeric string or any unknown name yields null.
      get
        {
        RollingMode? result = null;

        string valueName = "RollingMode";
        string stringDefaultValue = string.Empty;

        string rollingModeAsString = GetString(valueName, stringDefaultValue);

        if (rollingModeAsString == RollingMode.Once.ToString())
          {
          result = RollingMode.Once;
          }
        else if (rollingModeAsString == RollingMode.Composite.ToString())
          {
          result = RollingMode.Composite;
          }
        else if (rollingModeAsString == RollingMode.Date.ToString())
          {
          result = RollingMode.Date;
          }
        else if (rollingModeAsString == RollingMode.Size.ToString())
          {
          result = RollingMode.Size;
          }
        else if (rollingModeAsString == RollingMode.Roll.ToString())
          {
          result = RollingMode.Roll;
          }


        return result;
        }

      // Written as the enum's name, which is what the getter compares against. Null deletes the
      // value.
      set
        {
        RollingMode? f = value;
        if (f.HasValue)
          {
          string valueName = "RollingMode";
          string stringValue = f.Value.ToString();
          SetValue(valueName, stringValue);
          }
        else
          {
          DeleteValue("RollingMode");
          }
        }
      }




    /// <summary>
    /// The point at which the log file is rolled.
    /// </summary>
    public RollPoint? FileRollPoint
      {
      // Unlike FileRollingMode, the parse here ignores case, and Enum.TryParse also accepts
      // numeric text. Text that cannot be parsed yields null.
      get
        {
        RollPoint? result = default(RollPoint?);

        string valueName = "RollPoint";
        string stringDefaultValue = string.Empty;

        string rollPointAsString = GetString(valueName, stringDefaultValue);
        if (!string.IsNullOrWhiteSpace(rollPointAsString))
          {
          RollPoint point;
          if (Enum.TryParse<RollPoint>(rollPointAsString, true, out point))
            {
            result = point;
            }
          }

        return result;
        }

      set
        {
        RollPoint? f = value;
        if (f.HasValue)
          {
          string valueName = "RollPoint";
          string stringValue = f.Value.ToString();
          SetValue(valueName, stringValue);
          }
        else
          {
          DeleteValue("RollPoint");
          }
        }
      }


    /// <summary>
    /// Get or set whether log messages are written to the currently established log file or not.
    /// </summary>
    public bool? IsFileOutputEnabled
      {
      get
        {
        const string valueName = "IsFileOutputEnabled";
        // A missing value reads as null.
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsFileOutputEnabled";
        SetValue(valueName, TriStateBoolean.From(value));
        }
      }


    /// <summary>
    /// Null when no IsFatalEnabled value is stored. SetIsFatalEnabled(null) deletes the value.
    /// </summary>
    public bool? GetIsFatalEnabled()
      {
      const string valueName = "IsFatalEnabled";
      return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
      }

    public void SetIsFatalEnabled(bool? value)
      {
      const string valueName = "IsFatalEnabled";
      var value2 = TriStateBoolean.From(value);
      SetValue(valueName, value2);
      }


    /// <summary>
    /// Null when no IsInfoEnabled value is stored. SetIsInfoEnabled(null) deletes the value.
    /// </summary>
    public bool? GetIsInfoEnabled()
      {
      const string valueName = "IsInfoEnabled";
      return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
      }

    public void SetIsInfoEnabled(bool? value)
      {
      const string valueName = "IsInfoEnabled";
      var value2 = TriStateBoolean.From(value);
      SetValue(valueName, value2);
      }


    /// <summary>
    /// Get or set whether a line is inserted between traces.
    /// </summary>
    public bool? IsInsertingLineBetweenTraces
      {
      get
        {
        const string valueName = "IsInsertingLineBetweenTraces";
        // Same tri-state storage as the other flags: absent reads as null.
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsInsertingLineBetweenTraces";
        var value2 = TriStateBoolean.From(value);
        SetValue(valueName, value2);
        }
      }


    /// <summary>
    /// Get or set whether a timestamp is inserted into the log at each program run.
    /// </summary>
    public bool? IsInsertingTimestampAtEachProgramRun
      {
      get
        {
        const string valueName = "IsInsertingTimestampAtEachProgramRun";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsInsertingTimestampAtEachProgramRun";
        var value2 = TriStateBoolean.From(value);
        SetValue(valueName, value2);
        }
      }


    /// <summary>
    /// Get or set whether the log is truncated at each program run.
    /// </summary>
    public bool? IsTruncatingAtEachProgramRun
      {
      get
        {
        const string valueName = "IsTruncatingAtEachProgramRun";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsTruncatingAtEachProgramRun";
        var value2 = TriStateBoolean.From(value);
        SetValue(valueName, value2);
        }
      }


    /// <summary>
    /// Get or set the maximum limit to permit the log file to grow to before rolling it.
    /// </summary>
    public uint? MaximumFileSize
      {
      // -1 is the not-stored marker, since the setter writes only uint values, which are never
      // negative. A missing value therefore reads as null.
      get
        {
        const string valueName = "MaximumFileSize";
        var d = GetInt64(valueName, -1);
        if (d == -1)
          {
          return null;
          }
        // Values the setter wrote lie in 0 to 4294967295, so they come through this cast
        // unchanged.
        var a = (uint)d;
        return a;
        }

      // Written as a QWORD so that GetInt64 can unbox it. The uint widens to Int64 without loss.
      set
        {
        const string valueName = "MaximumFileSize";
        if (value.HasValue)
          {
          uint f = value.Value;
          SetValueInt64(valueName, f);
          }
        else
          {
          DeleteValue(valueName);
          }
        }
      }



    public int? MaxSizeRollBackups
      {
      // -1 marks "no stored value", so a stored -1 also reads as null.
      get
        {
          const string valueName = "MaxSizeRollBackups";
          int i = GetInteger ( valueName, -1);
          if (i == -1)
            {
            return null;
            }
          return i;
        }

      // Written as a DWORD. Null deletes the value.
      set
        {
        const string valueName = "MaxSizeRollBackups";
        if (value.HasValue)
          {
          int f = value.Value;
          SetValue(valueName, f);
          }
        else
          {
          DeleteValue(valueName);
          }
        }
      }


    /// <summary>
    /// Null when no IsWarnEnabled value is stored. SetIsWarnEnabled(null) deletes the value.
    /// </summary>
    public bool? GetIsWarnEnabled()
      {
      const string valueName = "IsWarnEnabled";
      return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
      }

    public void SetIsWarnEnabled(bool? value)
      {
      const string valueName = "IsWarnEnabled";
      var value2 = TriStateBoolean.From(value);
      SetValue(valueName, value2);
      }


    /// <summary>
    /// Get or set whether hosts in logger messages are in effect showing as a prefix in the log view.
    /// </summary>
    public bool? IsShowingHostInPrefix
      {
      get
        {
        const string valueName = "IsShowingHostInPrefix";
        // A missing value reads as null. Setting null deletes the value.
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsShowingHostInPrefix";
        SetValue(valueName, TriStateBoolean.From(value));
        }
      }


    public bool? IsShowingLevelInPrefix
      {
      get
        {
        const string valueName = "IsShowingLevelInPrefix";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsShowingLevelInPrefix";
        SetValue(valueName, TriStateBoolean.From(value));
        }
      }


    /// <summary>
    /// Get or set whether any prefix text is in effect showing before a message in the log view.
    /// </summary>
    public bool? IsShowingPrefix
      {
      get
        {
        const string valueName = "IsShowingPrefix";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsShowingPrefix";
        SetValue(valueName, TriStateBoolean.From(value));
        }
      }


    public bool? IsShowingTimestampInPrefix
      {
      get
        {
        const string valueName = "IsShowingTimestampInPrefix";
        return GetTriStateBoolean(valueName, (bool?)null).NullableValue;
        }

      set
        {
        const string valueName = "IsShowingTimestampInPrefix";
        SetValue(valueName, TriStateBoolean.From(value));
        }
      }



    /// <summary>
    /// Get or set whether values are kept under the current-user hive (true) or the local-machine hive (false).
    /// </summary>
    public bool IsSpecificToUser
      {
      // Compares by reference with the shared Registry.CurrentUser key.
      get
        {
        return _hiveKey == Registry.CurrentUser;
        }
      // Takes effect for all later calls, since every path is resolved against _hiveKey. Values
      // already written under the other hive are not moved.
      set
        {
        if (value)
          {
          _hiveKey = Registry.CurrentUser;
          }
        else
          {
          _hiveKey = Registry.LocalMachine;
          }
        }
      }

    /// <summary>
    /// Get or set whether, in a 64-bit process, BaseKeyPath points into the 32-bit registry.
    /// </summary>
    public bool IsUsing32BitRegistry
      {
      get
        {
        return _isUsing32BitRegistry;
        }
      // Only changes what BaseKeyPath returns. Keys already written under the other view stay
      // where they are.
      set
        {
        _isUsing32BitRegistry = value;
        }
      }

    /// <summary>
    /// Root hive for every open, create and delete in this class. The constructor sets it again
    /// through IsSpecificToUser.
    /// </summary>
    RegistryKey _hiveKey = Registry.CurrentUser;

    #endregion Get and Set values relatiing to LogNut generally
    }
  }
