/*
 * Keeps int and double values as XOR-encoded digit strings under string keys. Setters add a shared
 * offset, XOR each character of the value's text with a process-wide key and store two decimal
 * digits per character; getters reverse these steps. Key and offset are static, created together
 * on first use of GlobalKey and shared by every instance, so stored strings decode only within the
 * same run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Used to encrypt/decrypt any integer or float data
/// </summary>
public class SecureDictionary {
	private Dictionary<string, string> securedValues = new Dictionary<string, string>();
	
	private string m_Seed;
	private static MD5 m_Md5 = null;
	
	/// <summary>
	/// Lowercase hex MD5 string (32 characters) cycled over the value's characters; null until
	/// generateGlobalKey runs.
	/// </summary>
	private static string m_GlobalKey;
	// encryption offset.. .
	private static int Offset;
	
	public SecureDictionary(string seed) {
		m_Seed = seed;
	}

    /// <summary>
    /// Reads two digits at a time as a byte and XORs it with the matching key character to rebuild
    /// the offset value's text, then subtracts Offset.
    /// </summary>
    private int decryptInt(string strKey, string strIn)
    {
        string strOut = string.Empty;
        for (int c = 0; c < strIn.Length; c = c + 2)
        {
            byte b = System.Convert.ToByte(strIn.Substring(c, 2));
            strOut += (char)(b ^ strKey[c / 2 % strKey.Length]);
        }
        return System.Convert.ToInt32(strOut) - Offset;
    }

    private double decryptDouble(string strKey, string strIn)
    {
        string strOut = string.Empty;
        for (int c = 0; c < strIn.Length; c = c + 2)
        {
            byte b = System.Convert.ToByte(strIn.Substring(c, 2));
            strOut += (char)(b ^ strKey[c / 2 % strKey.Length]);
        }
        return System.Convert.ToDouble(strOut) - Offset;
    }

    // encryption/decryption routine for integer
    private string encryptInt(string strKey, int val)
    {
        string strOut = string.Empty;
        // Offset is only set when the key is generated, so it is valid here because the GlobalKey
        // argument was evaluated before this body ran.
        val += Offset;
        string strIn = val.ToString();
        for (int c = 0; c < strIn.Length; c++)
        {
            // Each XOR result is written as at least two digits, e.g. '5' (53) XOR key character
            // 'a' (97) gives 84, stored as "84"; decryptInt relies on this two-digit width.
            strOut += string.Format("{0:00}", strIn[c] ^ strKey[c % strKey.Length]);
        }
        return strOut;
    }

    public int getIntVal(string key)
    {
        // A key that was never set reads as 0 rather than throwing.
        if (securedValues.ContainsKey(key))
        {
            return decryptInt(GlobalKey, securedValues[key]);
        }
        else
        {
            return 0;
        }
    }

    public void setIntVal(string key, int val)
    {
        securedValues[key] = encryptInt(GlobalKey, val);
    }

    // encryption/decryption routine for doube/float
    // This is needed for large values where integer is not suffice for hundreds of decimal points
    private string encryptDouble(string strKey, double val)
    {
        string strOut = string.Empty;
        val += Offset;
        string strIn = val.ToString();
        for (int c = 0; c < strIn.Length; c++)
        {
            strOut += string.Format("{0:00}", strIn[c] ^ strKey[c % strKey.Length]);
        }
        return strOut;
    }

    public double getDoubleVal(string key)
    {
        if (securedValues.ContainsKey(key))
        {
            return decryptDouble(GlobalKey, securedValues[key]);
        }
        else
        {
            return 0.0;
        }
    }

    public void setDoubleVal(string key, double val)
    {
        securedValues[key] = encryptDouble(GlobalKey, val);
    }

    private static void generateGlobalKey()
    {
        System.DateTime date = System.DateTime.Now;

        long current_time = date.Ticks;
        long base_time = (long)UnityEngine.Random.Range(0f, 100000000f);

        // Integer Range excludes the upper bound, so Offset lies in 50000..999999.
        Offset = UnityEngine.Random.Range(50000, 1000000);

        m_GlobalKey = Hash((current_time * base_time).ToString());
    }

    private static string GlobalKey
    {
        get
        {
            if (m_GlobalKey == null)
            {
                generateGlobalKey();
            }
            return m_GlobalKey;
        }
    }

    private static string Hash(string input)
    {
        if (m_Md5 == null)
        {
            m_Md5 = System.Security.Cryptography.MD5.Create();
        }
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        byte[] hash = m_Md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }
}
