/*
 * Reads license details and an evaluation record from the Windows registry under a company and
 * product subkey, and writes the evaluation record back. License values are searched under the
 * current user, then the local machine, then its 32-bit view. The location where a value is first
 * found is cached, so the later reads in the same call use that location. The evaluation record is
 * 13 bytes, stored Base64-encoded in one current-user value, and the last record read or saved is
 * cached for UpdateLastCheck. As a struct, each copy keeps its own cached state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

internal struct LicenseStore {
    // Registry entry constants
    private const string RE_Software             = "Software";
    private const string RE_LocalMachineSoftware = "SOFTWARE";
    private const string RE_Wow6432Node          = @"SOFTWARE\Wow6432Node";
    private const string RE_LicenseKey           = "License";
    private const string RE_OwnerKey             = "LicenseOwner";
    private const string RE_SecondOwnerKey       = "LicenseKey";
    private const string RE_TypeKey              = "LicenseType";
    private const string RE_EvaluationData       = "EvaluationData";

    // Evaluation data offsets
    private const int EvaluationStartTime    = 4;
    /// <summary>
    /// Record layout: byte 0 is the major version, byte 1 the minor version, bytes 2 and 3 the
    /// count with the high byte first, then three times starting at 4, 7 and 10. Each time
    /// therefore takes three bytes, and the whole record is 13 bytes.
    /// </summary>
    private const int EvaluationEndTime      = 7;
    private const int EvaluationPossibleTime = 10;
    private const int EvaluationDataLength   = 13;

    /// <summary>
    /// Hive and subkey where a license value was last found; while both are set, GetRegistryValue
    /// reads only there. GetLicenseInfo clears them when it finishes.
    /// </summary>
    private object m_registryRoot;
    private string m_registrySubKeyPath;
    private string m_companyName;
    private string m_productName;
    /// <summary>
    /// Last evaluation record read or successfully saved; UpdateLastCheck patches it in place
    /// instead of reading it again.
    /// </summary>
    private byte[] m_evaluationData;

    public LicenseStore(string companyName, string productName) {
        m_companyName        = companyName;
        m_productName        = productName;
        m_registryRoot       = null;
        m_registrySubKeyPath = null;
        m_evaluationData     = null;
    }

    // License check functions
    public void GetLicenseInfo(ref string[] licenseData) {
        // Both lookups cache the location where they find a value, so once the key or the owner is
        // found, the remaining reads in this call use that same hive.
        string licenseKey        = GetRegistryValue(RE_LicenseKey, true, true, true);
        string licensedPersonOrg = GetRegistryValue(RE_OwnerKey,   true, true, true);

        // When only the owner is present, the key comes from the LicenseKey value in the cached
        // location, without changing the cache.
        if (String.IsNullOrEmpty(licenseKey) && !String.IsNullOrEmpty(licensedPersonOrg)) { // Second key value
            licenseKey = GetRegistryValue(RE_SecondOwnerKey, true, true, false);
        }

        // The caller's array is replaced only when a key was found; otherwise it is left as passed
        // in.
        if (!String.IsNullOrEmpty(licenseKey)) {
            string licenseType = GetRegistryValue(RE_TypeKey, true, true, true);

            licenseData    = new string[3];
            licenseData[0] = licensedPersonOrg;
            licenseData[1] = licenseType;
            licenseData[2] = licenseKey;
        }

        // Clearing the cache makes the next call search every location again.
        m_registryRoot       = null;
        m_registrySubKeyPath = null;
    }

    public bool TryReadEvaluationData(out int evaluationVersionMajor, out int evaluationVersionMinor, out int evaluationCount, out DateTime evaluationStartTime, out DateTime evaluationEndTime, out DateTime evaluationPossibleTime) {
        m_evaluationData = ReadEvaluationData();
        // A missing value, or a record of any length other than 13, gives zeros and
        // DateTime.MinValue. The read array is cached even then.
        if (m_evaluationData == null || m_evaluationData.Length != EvaluationDataLength) {
            evaluationVersionMajor = 0;
            evaluationVersionMinor = 0;
            evaluationCount        = 0;
            evaluationStartTime    = DateTime.MinValue;
            evaluationEndTime      = DateTime.MinValue;
            evaluationPossibleTime = DateTime.MinValue;
            return false;
        } else {
            bool isSuccess;
            try {
                evaluationVersionMajor = m_evaluationData[0];
                evaluationVersionMinor = m_evaluationData[1];
                // The count is stored high byte first: bytes 0x01 and 0x2C give (1 << 8) + 44 =
                // 300.
                evaluationCount        = (m_evaluationData[2] << 8) + m_evaluationData[3];

                bool isNotTimeValid = false;
                // The same flag is passed by ref to all three reads, and its final value decides
                // the result.
                evaluationStartTime    = DateEncoder.ReadTime(m_evaluationData, EvaluationStartTime,    false, ref isNotTimeValid);
                evaluationEndTime      = DateEncoder.ReadTime(m_evaluationData, EvaluationEndTime,      true,  ref isNotTimeValid);
                evaluationPossibleTime = DateEncoder.ReadTime(m_evaluationData, EvaluationPossibleTime, false, ref isNotTimeValid);
                isSuccess              = !isNotTimeValid;
            } catch (Exception) { // Exception reading bytes
                evaluationVersionMajor = 0;
                evaluationVersionMinor = 0;
                evaluationCount        = 0;
                evaluationStartTime    = DateTime.MinValue;
                evaluationEndTime      = DateTime.MinValue;
                evaluationPossibleTime = DateTime.MinValue;
                isSuccess              = false;
            }
            return isSuccess;
        }
    }


    public bool SaveForVersion(Version version, DateTime evaluationStartTime, DateTime evaluationEndTime, DateTime evaluationPossibleTime) {
        // Version.Build is passed as the evaluation count; an undefined build number is -1, which
        // is clamped to 0 below.
        return SaveEvaluationData(version.Major, version.Minor, version.Build, evaluationStartTime, evaluationEndTime, evaluationPossibleTime);
    }
    public bool SaveEvaluationData(int evaluationVersionMajor, int evaluationVersionMinor, int evaluationCount, DateTime evaluationStartTime, DateTime evaluationEndTime, DateTime evaluationPossibleTime) {
        List<byte> bytes = new List<byte>();
        
        // Check overflow
        if (evaluationVersionMajor < 0)     { evaluationVersionMajor = 0; }
        // Out-of-range values are clamped rather than wrapped, so a count of 70000 is stored as
        // 65535.
        if (evaluationVersionMajor > 255)   { evaluationVersionMajor = 255; }
        if (evaluationVersionMinor < 0)     { evaluationVersionMinor = 0; }
        if (evaluationVersionMinor > 255)   { evaluationVersionMinor = 255; }
        if (evaluationCount        < 0)     { evaluationCount = 0; }
        if (evaluationCount        > 65535) { evaluationCount = 65535; }

        // Version major
        bytes.Add((byte)(evaluationVersionMajor));
        // Version minor
        bytes.Add((byte)(evaluationVersionMinor));
        // Evaluation count
        bytes.Add((byte)(evaluationCount >> 8));
        bytes.Add((byte)(evaluationCount & 0xFF));
        // Evaluation time start
        bytes.AddRange(DateEncoder.ConvertTimeToBytes(evaluationStartTime));
        // Evaluation time end
        bytes.AddRange(DateEncoder.ConvertTimeToBytes(evaluationEndTime));
        // Evaluation time possible
        bytes.AddRange(DateEncoder.ConvertTimeToBytes(evaluationPossibleTime));
        // The three encoded times follow the four header bytes, matching the offsets that
        // TryReadEvaluationData reads.
        byte[] evaluationBytes = bytes.ToArray();

        bool isWritten = WriteEvaluationData(evaluationBytes);
        // The cache is replaced only after a successful write, so a failed save keeps the previous
        // record.
        if (isWritten) {
            m_evaluationData = evaluationBytes;
        }
        return isWritten;
    }

    /// <summary>
    /// Changes only the third time field, reading the record first when nothing is cached.
    /// </summary>
    public bool UpdateLastCheck(DateTime lastCheckTime) {
        if (m_evaluationData == null) {
            m_evaluationData = ReadEvaluationData();
        }
        // No data found, create a new one
        if (m_evaluationData == null) {
            // With no stored record, a new one is written with version 1.0, count 0, the first two
            // times at DateTime.MinValue and the given time as the third.
            return SaveEvaluationData(1, 0, 0, DateTime.MinValue, DateTime.MinValue, lastCheckTime);
        }
        // Change only the possible evaluation time
        byte[] firstTimeBytes = DateEncoder.ConvertTimeToBytes(lastCheckTime);
        // Only the first three bytes of the encoded time are copied, into offsets 10 to 12. The
        // cached array is changed before the write, so it holds the new time even if the write
        // fails.
        m_evaluationData[EvaluationPossibleTime]     = firstTimeBytes[0];
        m_evaluationData[EvaluationPossibleTime + 1] = firstTimeBytes[1];
        m_evaluationData[EvaluationPossibleTime + 2] = firstTimeBytes[2];
        return WriteEvaluationData(m_evaluationData);
    }

    public bool HasLicenseKey() { // Check if a license key is stored
        // Reads the LicenseKey value through the same location search as the other license values,
        // without caching where it was found; an empty string counts as no key.
        return !string.IsNullOrEmpty(GetRegistryValue(RE_SecondOwnerKey, true, true, false));
    }
    
    // General utilities
    private byte[] ReadEvaluationData() {
        // The record is read only from the current-user Software subkey, the same place
        // WriteEvaluationData stores it.
        string encodedData = GetRegistryValue(Microsoft.Win32.Registry.CurrentUser, RE_Software, RE_EvaluationData);
        if (encodedData != null) { // Just return the encoded value
            return Convert.FromBase64String(encodedData);
        } else { // Return null
            return null;
        }
    }
    private bool WriteEvaluationData(byte[] value) {
        // Writes go only to the current-user Software\company\product key, which is created when
        // it does not exist.
        string keyPath                   = RE_Software + "\\" + m_companyName + "\\" + m_productName;
        string encodedValue              = Convert.ToBase64String(value);
        bool   isSuccess                 = false;
        RegistryKey appKey               = null;
        try {
            appKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
            if (appKey == null) {
                appKey = Registry.CurrentUser.CreateSubKey(keyPath);
            }
            if (appKey != null) {
                appKey.SetValue(RE_EvaluationData, encodedValue);
                isSuccess = true;
            }
        } catch (Exception) {
            // Exception writing new evaluation time
        } finally {
            // Any failure leaves isSuccess false, and the key handle is released either way.
            if (appKey != null) {
                appKey.Dispose();
                appKey = null;
            }
        }
        return isSuccess;
    }

    // Registry functions
    private string GetRegistryValue(string keyName, bool checkSoftware, bool checkLocalMachine, bool saveKeyOnSubKey) {
        string encodedData;
        if (m_registryRoot != null && m_registrySubKeyPath != null) { // Already saved with value
            encodedData = GetRegistryValue(m_registryRoot as RegistryKey, m_registrySubKeyPath, keyName);
        } else {
            // Search Software
            if (checkSoftware) {
                encodedData = GetRegistryValue(Registry.CurrentUser, RE_Software, keyName);
                if (encodedData != null) { // Found CurrentUser
                    if (saveKeyOnSubKey) {
                        m_registryRoot       = Registry.CurrentUser;
                        m_registrySubKeyPath = RE_Software;
                    }
                }
            } else {
                encodedData = null;
            }
            // Search LocalMachine
            if (encodedData == null && checkLocalMachine) {
                // The local machine is tried only when the current-user search found nothing.
                encodedData = GetRegistryValue(Registry.LocalMachine, RE_LocalMachineSoftware, keyName);
                if (encodedData != null) { // Found LocalMachine
                    if (saveKeyOnSubKey) {
                        m_registryRoot       = Registry.LocalMachine;
                        m_registrySubKeyPath = RE_LocalMachineSoftware;
                    }
                } else { // Check LocalMachine 32bit on 64 bit
                    // In a 64-bit process, the Wow6432Node path is searched explicitly as the last
                    // fallback.
                    if (Environment.Is64BitProcess) {
                        encodedData = GetRegistryValue(Registry.LocalMachine, RE_Wow6432Node, keyName);
                        if (encodedData != null && saveKeyOnSubKey) { // Found LocalMachine 32bit
                            m_registryRoot       = Registry.LocalMachine;
                            m_registrySubKeyPath = RE_Wow6432Node;
                        }
                    }
                }
            }
        }
        return encodedData;
    }
    private string GetRegistryValue(RegistryKey registryRoot, string registrySubKeyPath, string keyName) {
        string value   = null;
        // With subkey path SOFTWARE, company C and product P, this opens SOFTWARE\C\P. A value
        // that is missing or is not a string yields null, and read errors are swallowed.
        string keyPath = registrySubKeyPath + "\\" + m_companyName + "\\" + m_productName;
        RegistryKey appKey = null;
        try {
            appKey = registryRoot.OpenSubKey(keyPath);
            if (appKey != null) {
                value = appKey.GetValue(keyName) as string;
            }
        } catch (Exception) {
            // Exception reading registry
        } finally {
            if (appKey != null) {
                appKey.Dispose();
                appKey = null;
            }
        }
        return value;
    }
}
