/*
 * Defines World, a component that holds a world's UI colour, camera bounds and navigation buttons,
 * and Util, a set of static helpers. Util shows alert and note popups through DoozyUI
 * notifications and formats millisecond times. It converts JSON without throwing, builds random
 * strings, decrypts AES-CBC data and checks RSA signatures against a fixed public key. It also
 * derives month-based content ids and encodes version strings as numbers. The User and
 * UserBehavior classes use its JSON helpers for their PlayerPrefs storage.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DoozyUI;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Touchable))]
public class World : MonoBehaviour {
    public Color uiColor;
    public float minCamera;
    public float maxCamera;

    public Transform PreviousButton;
    public Transform NextButton;
}

public static class Util {
	/// <summary>
	/// Whole seconds of local time counted from the start of year 1.
	/// </summary>
	public static long GetNowTicksInSeconds() {
		return DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
	}

    /// <summary>
    /// The close callback is wrapped in a null-checking lambda, so the popup always receives a
    /// non-null close action.
    /// </summary>
    public static void ShowAlert(string aTitle, string aBody, string[] aButtonNames = null, UnityAction[] aButtonCallbacks = null, UnityAction aCloseCallback = null) {
        var alert = UIManager.ShowNotification("UINotification/AlertPrefab", -1);
        alert.gameObject.GetComponent<AlertPopup>().Set(aTitle, aBody, aButtonNames, aButtonCallbacks, () => {
            if (aCloseCallback != null) {
                aCloseCallback();
            }
        });
    }

    /// <summary>
    /// For example, 83456 ms gives "01:23.456" with milliseconds and "01:23" without.
    /// </summary>
    public static string GetFormattedTime(int timeInMs, bool includeMilliseconds) {
        var t = TimeSpan.FromSeconds(timeInMs / 1000.0f);
        if (includeMilliseconds) {
            return string.Format("{0:D2}:{1:D2}.{2:D3}", t.Minutes, t.Seconds, t.Milliseconds);
        }
        return string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
    }

    /// <summary>
    /// Picks the format by length: under a minute it shows seconds and hundredths (12345 ms gives
    /// "12.34"), under an hour it shows mm:ss, and otherwise it shows hh:mm:ss.
    /// </summary>
    public static string GetFormattedTimeShort(int timeInMs) {
        var t = TimeSpan.FromSeconds(timeInMs / 1000.0f);
        if (timeInMs < 60000) {
            return string.Format("{0:D}.{1:D2}", t.Seconds, t.Milliseconds / 10);
        } else if (timeInMs < 3600000) {
            return string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
    }

    public static void ShowNote(string label, bool isPositive, float lifetime=2) {
        var note = UIManager.ShowNotification("UINotification/QuickNotePrefab", lifetime);
        note.gameObject.GetComponent<NotePopup>().Set(label, isPositive);
    }

    public static void ShowStartupNote() {
    }

    /// <summary>
    /// Half the canvas width divided by its reference pixels per unit, or 0 when the DoozyUI canvas
    /// is missing. For example, a width of 1080 with 100 pixels per unit gives 5.4.
    /// </summary>
    public static float GetScreenWidthInUnits() {
        var dz = GameObject.Find("DoozyUI");
        if (dz != null) {
            var canvas = dz.GetComponent<Canvas>();
            var canvasRt = dz.GetComponent<RectTransform>();
            if (canvas != null && canvasRt != null) {
                return canvasRt.rect.width / (canvas.referencePixelsPerUnit * 2);
            }
        }
        return 0;
    }

    public static bool IsShowingNotification() {
        return GameObject.FindWithTag("Notif") != null;
    }

    /// <summary>
    /// Among tagged notifications that have a PlayMakerFSM, picks the one whose child canvas has
    /// the highest sorting order. On ties the first one found is kept, and the result is null when
    /// none qualify.
    /// </summary>
    public static Transform GetTopNotification() {
        Transform result = null;
        int currentSortingOrder = 0;
        foreach (var go in GameObject.FindGameObjectsWithTag("Notif")) {
            var fsm = go.GetComponent<PlayMakerFSM>();
            if (fsm != null) {
                foreach (Transform t in go.transform) {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) {
                        if (result == null || c.sortingOrder > currentSortingOrder) {
                            currentSortingOrder = c.sortingOrder;
                            result = go.transform;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Never throws: a failure is logged and null is returned.
    /// </summary>
    public static string JSONToString(JSONNode json) {
        try {
            return json.ToString();
        } catch (Exception e) {
            Debug.Log("[JSON] " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// A parse error or a null result becomes a JSONNull, so callers can always test IsNull.
    /// </summary>
    public static JSONNode StringToJSON(string str) {
        try {
            return JSON.Parse(str) ?? new JSONNull();
        } catch (Exception e) {
            Debug.Log("[JSON] " + e.Message);
            return new JSONNull();
        }
    }

    /// <summary>
    /// Lowercase letters and digits drawn with Unity's random generator. A length of 0 gives an
    /// empty string.
    /// </summary>
    public static string GenerateRandomString(int length) {
        string alphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
        char[] characters = new char[length];
        for (int i = 0; i < characters.Length; ++i) {
            characters[i] = alphabet[UnityEngine.Random.Range(0, alphabet.Length)];
        }
        return new string(characters);
    }

    /// <summary>
    /// Decrypts AES in CBC mode with the given key and IV, then reads the bytes as text through a
    /// StreamReader.
    /// </summary>
    public static string Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv) {
        string plaintext = null;
        using (AesManaged aesAlg = new AesManaged()) {
            aesAlg.Key = key;
            aesAlg.IV = iv;
            aesAlg.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes)) {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }

        }
        return plaintext;
    }

    /// <summary>
    /// Verifies a signature over the SHA-256 hash of the data using the embedded public key,
    /// returning false when it does not match.
    /// </summary>
    public static bool IsValidSign(byte[] data, byte[] signature) {
        var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
        string xmlString = "<RSAKeyValue><Modulus>yYpWYqi4P0Yeh2/1lqgplbt0XDGWH4/sr//66pwrHsjNXP2J0oDBQCse5v0Y/Fat4LAT7fctTcntjpKXo1KsWBVW5N4dmFFi6mw1A/xtAUkD8pIgH71Y0B9fKdNL603jWFQrJ3qCMTe1II/7F+Pox/JylM4kZarJkd5z5c4Z3x7+Sm0kk8pHJSRGPtCZi1fNCTKfUNKxCr9LFzrU9SwGkMc1C4qDrDYD4Q+TIfAlryinxvtUh6fpEFI9ksS2dzvJ3jU9j84kwp9KOMD6VE8l0dYxo7P/FG4/UIKZq8/ddekqYBP0w8nLOaLHOZsxRhQ1MVK+TTMfq6nHSCCWPFYsrQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        rsa.FromXmlString(xmlString);
        return rsa.VerifyData(data, "SHA256", signature);
    }

    /// <summary>
    /// Gives the year and a two-digit month after shifting by whole months, so an offset of -1 in
    /// January yields December of the prior year.
    /// </summary>
    public static string GetContentIdFromDate(int monthOffsetFromNow=0) {
        var now = DateTime.Now.AddMonths(monthOffsetFromNow);
        return now.Year.ToString("D4") + now.Month.ToString("D2");
    }

    /// <summary>
    /// Counts the days left after today, with a floor of 1: on the last day of the month it returns
    /// 1 rather than 0, and on day 10 of a 30-day month it returns 20.
    /// </summary>
    public static int GetDaysLeftInCurrentMonth() {
        var now = DateTime.Now;
        return Mathf.Max(DateTime.DaysInMonth(now.Year, now.Month) - now.Day, 1);
    }

    /// <summary>
    /// Gives each dot-separated part three decimal digits, starting from the right. For example,
    /// "1.2.3" gives 3 + 2*1000 + 1*1000000 = 1002003. A non-numeric part counts as 0 but still
    /// takes its slot.
    /// </summary>
    public static long VersionStringToLong(string input) {
        long result = 0;
        long multiplier = 1;
        var bits = input.Split('.');
        for (var i = bits.Length - 1; i >= 0; i--) {
            int value;
            if (int.TryParse(bits[i], out value)) {
                result += (multiplier * value);
            }
            multiplier *= 1000;
        }
        return result;
    }
}
