/*
 * Persists game progress to one file. GameData is turned into JSON with JsonUtility,
 * GZip-compressed, AES-encrypted under a fresh random IV, and hashed with SHA-256. The file holds
 * the 16-byte IV, then the 32-byte hash, then the ciphertext. Load reverses that chain and writes
 * a default save when the file is absent, too short, or its hash differs. Mouse sensitivity and
 * volumes are NonSerialized, so they never reach the file; they live in PlayerPrefs, which Save
 * writes and Load copies back into the object. Extension methods on GameData act as accessors: the
 * progress setters rewrite the file at once, while the settings setters touch only PlayerPrefs.
 */
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using System;
using System.IO.Compression;
using System.Text;

public static class SaveSystem
{
    #region Save/Load Data
    /// <summary>
    /// Only the two int fields are written to JSON. The readonly settings objects get their values
    /// from their field initializers and are then overwritten from PlayerPrefs by Load.
    /// </summary>
    [Serializable]
    public class GameData
    {
        [NonSerialized]
        public readonly MouseSensitivity MouseSensitivity = new MouseSensitivity();
        [NonSerialized]
        public readonly SoundLevels soundLevels = new SoundLevels();

        public int highestLevelCompleted = 0;

        public int endlessHighestKillCount = 0;
    }

    /// <summary>
    /// Each volume is held to the closed range 0 to 1. Its setter throws
    /// ArgumentOutOfRangeException outside that range, so 0 and 1 themselves are accepted.
    /// </summary>
    public class SoundLevels
    {

        public float MasterVolume
        {
            get => masterVolume;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Master volume must be between 0 and 1");
                }
                masterVolume = value;
            }
        }
        /// <summary>
        /// Default used until Load or SetSoundLevels assigns a value from PlayerPrefs or a caller.
        /// </summary>
        private float masterVolume = 0.8f;


        public float MusicVolume
        {
            get => musicVolume;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Music volume must be between 0 and 1");
                }
                musicVolume = value;
            }
        }
        private float musicVolume = 0.5f;


        public float EffectsVolume
        {
            get => effectsVolume;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Effects volume must be between 0 and 1");
                }
                effectsVolume = value;
            }
        }
        private float effectsVolume = 0.7f;
    }

    /// <summary>
    /// Holds the same 0 to 1 range check as the volumes; both axes start at 1.
    /// </summary>
    public class MouseSensitivity
    {

        public float X
        {
            get => x;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Mouse sensitivity must be between 0 and 1");
                }
                x = value;
            }
        }
        private float x = 1;


        public float Y
        {
            get => y;
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("Mouse sensitivity must be between 0 and 1");
                }
                y = value;
            }
        }
        private float y = 1;
    }


    /// <summary>
    /// Evaluated once, when the class is first touched; every read and write of the save file goes
    /// through this single path.
    /// </summary>
    private static string savePath = Application.persistentDataPath + "/game_data.dat";

    // Key Parts for Obfuscation with XOR
    static readonly byte[] keyPart1 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    static readonly byte[] keyPart2 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };


    /// <summary>
    /// These PlayerPrefs key names are shared by Save, Load and the setters. Renaming one leaves
    /// the value already stored under the old name unread.
    /// </summary>
    const string MOUSE_SENSITIVITY_X = "MouseSensitivityX";
    const string MOUSE_SENSITIVITY_Y = "MouseSensitivityY";

    const string MASTER_VOLUME = "MasterVolume";
    const string MUSIC_VOLUME = "MusicVolume";
    const string EFFECTS_VOLUME = "EffectsVolume";

    /// <summary>
    /// Key bind overrides are kept only in PlayerPrefs and never go into the encrypted file.
    /// </summary>
    const string KEY_BIND_OVERRIDES = "KeyBindOverrides";


    /// <summary>
    /// Writes defaults immediately, so the next Load finds a valid file. Load also uses this to
    /// replace an unreadable file.
    /// </summary>
    public static GameData CreateSaveFile()
    {
        GameData gameData = new GameData();
        Save(gameData);
        return gameData;
    }
    /// <summary>
    /// Compression runs before encryption because ciphertext does not shrink. The hash is taken
    /// over the ciphertext, so Load can reject a file before decrypting anything.
    /// </summary>
    public static void Save(GameData gameData)
    {
        // Serialize Data to JSON
        string json = JsonUtility.ToJson(gameData);

        // Compress JSON Data
        byte[] compressedData = Compress(Encoding.UTF8.GetBytes(json));

        // Encrypt Data
        byte[] iv;
        // A new IV is generated on every save, so saving identical data twice still produces
        // different ciphertext.
        byte[] encryptedData = Encrypt(compressedData, out iv);

        // Generate Hash for Integrity Check
        byte[] hash = GenerateHash(encryptedData);

        // Write Data to File
        using (var fileStream = new FileStream(savePath, FileMode.Create))
        {
            // This write order is the layout Load slices by: bytes 0–15 hold the IV, 16–47 the
            // hash, and 48 onward the ciphertext. For example, 64 bytes of ciphertext give a
            // 112-byte file.
            fileStream.Write(iv, 0, iv.Length);
            fileStream.Write(hash, 0, hash.Length);
            fileStream.Write(encryptedData, 0, encryptedData.Length);
        }

        // Store Milestone Settings in PlayerPrefs to Prevent Direct Editing of Save File (thus cheating)
        PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_X, gameData.MouseSensitivity.X);
        PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_Y, gameData.MouseSensitivity.Y);

        PlayerPrefs.SetFloat(MASTER_VOLUME, gameData.soundLevels.MasterVolume);
        PlayerPrefs.SetFloat(MUSIC_VOLUME, gameData.soundLevels.MusicVolume);
        PlayerPrefs.SetFloat(EFFECTS_VOLUME, gameData.soundLevels.EffectsVolume);

        // Save PlayerPrefs
        PlayerPrefs.Save();
    }


    /// <summary>
    /// Unity calls this once at startup, before the first scene loads, so the save file and
    /// PlayerPrefs entries exist before any scene code runs.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static GameData Load()
    {
        // 48 is the 16-byte IV plus the 32-byte hash. A shorter file cannot even hold the header,
        // so it is replaced with defaults.
        if (!File.Exists(savePath) || new FileInfo(savePath).Length < 48)
        {
            return CreateSaveFile();
        }

        byte[] combinedData = File.ReadAllBytes(savePath);

        byte[] iv = new byte[16];
        byte[] hash = new byte[32];
        // Everything after the 48-byte header is ciphertext. A 112-byte file yields 64 bytes here.
        byte[] encryptedData = new byte[combinedData.Length - 48];

        Array.Copy(combinedData, 0, iv, 0, 16);
        Array.Copy(combinedData, 16, hash, 0, 32);
        Array.Copy(combinedData, 48, encryptedData, 0, encryptedData.Length);

        // Verify Data Integrity
        byte[] calculatedHash = GenerateHash(encryptedData);
        // Both arrays are 32-byte SHA-256 outputs, so every byte is compared.
        if (!HashesMatch(hash, calculatedHash))
        {
            Debug.LogError("Save file tampered with! Aborting load.");
            // This overwrites the bad file, so stored progress is lost. Save also writes the
            // default sensitivity and volumes into PlayerPrefs, so those settings reset as well.
            return CreateSaveFile();
        }

        // Decrypt Data
        byte[] decryptedData = Decrypt(encryptedData, iv);

        // Decompress Data
        byte[] decompressedData = Decompress(decryptedData);

        // Convert Data to JSON
        string json = Encoding.UTF8.GetString(decompressedData);

        // Convert JSON to Data Object
        GameData gameData = JsonUtility.FromJson<GameData>(json);

        // Safety Check to Stored Milestone Settings
        if (PlayerPrefs.HasKey(MOUSE_SENSITIVITY_X) && PlayerPrefs.HasKey(MOUSE_SENSITIVITY_Y))
        {
            // PlayerPrefs wins over the object here. The values pass through the range-checked
            // setters, so a stored value outside 0 to 1 throws during Load.
            gameData.MouseSensitivity.X = PlayerPrefs.GetFloat(MOUSE_SENSITIVITY_X);
            gameData.MouseSensitivity.Y = PlayerPrefs.GetFloat(MOUSE_SENSITIVITY_Y);
        }
        else
        {
            // This is reached when either key is missing. Both keys are then rewritten from the
            // object's defaults, keeping the pair consistent.
            PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_X, gameData.MouseSensitivity.X);
            PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_Y, gameData.MouseSensitivity.Y);
        }

        // The same rule applies to the three volumes: they are read back only when all three keys
        // exist; otherwise all three are seeded.
        if (PlayerPrefs.HasKey(MASTER_VOLUME) && PlayerPrefs.HasKey(MUSIC_VOLUME) && PlayerPrefs.HasKey(EFFECTS_VOLUME))
        {
            gameData.soundLevels.MasterVolume = PlayerPrefs.GetFloat(MASTER_VOLUME);
            gameData.soundLevels.MusicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME);
            gameData.soundLevels.EffectsVolume = PlayerPrefs.GetFloat(EFFECTS_VOLUME);
        }
        else
        {
            PlayerPrefs.SetFloat(MASTER_VOLUME, gameData.soundLevels.MasterVolume);
            PlayerPrefs.SetFloat(MUSIC_VOLUME, gameData.soundLevels.MusicVolume);
            PlayerPrefs.SetFloat(EFFECTS_VOLUME, gameData.soundLevels.EffectsVolume);
        }

        PlayerPrefs.Save();

        // Return Data Object
        return gameData;
    }


    /// <summary>
    /// Aes.Create uses CBC mode with PKCS7 padding by default, so the output is the input rounded
    /// up to the next multiple of 16. For example, 40 bytes become 48, and 48 bytes become 64.
    /// FlushFinalBlock writes the padded last block; without it, ToArray would miss that block.
    /// </summary>
    private static byte[] Encrypt(byte[] data, out byte[] iv)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = GetObfuscatedKey();
            aesAlg.GenerateIV();
            iv = aesAlg.IV;

            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    csEncrypt.Write(data, 0, data.Length);
                    csEncrypt.FlushFinalBlock();
                    return msEncrypt.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Uses the same key as Encrypt plus the IV read from the file header. FlushFinalBlock strips
    /// the padding and throws a CryptographicException if the padding does not check out, for
    /// instance after a key change.
    /// </summary>
    private static byte[] Decrypt(byte[] data, byte[] iv)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = GetObfuscatedKey();
            aesAlg.IV = iv;

            using (var msDecrypt = new MemoryStream())
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    csDecrypt.Write(data, 0, data.Length);
                    csDecrypt.FlushFinalBlock();
                    return msDecrypt.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Returns 32 bytes, which is exactly the size of the hash slot in the file layout.
    /// </summary>
    private static byte[] GenerateHash(byte[] data)
    {
        using (var sha256 = SHA256.Create())
        {
            return sha256.ComputeHash(data);
        }
    }

    /// <summary>
    /// Loops over hash1's length and returns false at the first byte that differs.
    /// </summary>
    private static bool HashesMatch(byte[] hash1, byte[] hash2)
    {
        for (int i = 0; i < hash1.Length; i++)
        {
            if (hash1[i] != hash2[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Joins the two key parts and XORs every byte with one constant. Save and Load both call this,
    /// so they derive the same key. Changing either part or the constant leaves existing files
    /// passing the hash check but failing to decrypt.
    /// </summary>
    private static byte[] GetObfuscatedKey()
    {
        byte[] key = new byte[keyPart1.Length + keyPart2.Length];
        Buffer.BlockCopy(keyPart1, 0, key, 0, keyPart1.Length);
        Buffer.BlockCopy(keyPart2, 0, key, keyPart1.Length, keyPart2.Length);

        byte xorValue = 0x5A;
        for (int i = 0; i < key.Length; i++)
            key[i] ^= xorValue;

        return key;
    }


    /// <summary>
    /// The GZipStream must be disposed before ToArray so the gzip trailer is flushed into
    /// compressedStream. That is why ToArray sits outside the inner using.
    /// </summary>
    private static byte[] Compress(byte[] data)
    {
        using (var compressedStream = new MemoryStream())
        {
            using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Compress))
            {
                gzipStream.Write(data, 0, data.Length);
            }
            return compressedStream.ToArray();
        }
    }

    /// <summary>
    /// Inflates the whole gzip stream into memory; the result is the UTF-8 JSON bytes.
    /// </summary>
    private static byte[] Decompress(byte[] data)
    {
        using (var compressedStream = new MemoryStream(data))
        {
            using (var decompressionStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            {
                using (var decompressedStream = new MemoryStream())
                {
                    decompressionStream.CopyTo(decompressedStream);
                    return decompressedStream.ToArray();
                }
            }
        }
    }
    #endregion

    #region Settings
    /// <summary>
    /// Returns the live object, so writing through it changes GameData without updating
    /// PlayerPrefs.
    /// </summary>
    public static MouseSensitivity GetMouseSensitivity(this GameData gameData)
    {
        return gameData.MouseSensitivity;
    }
    /// <summary>
    /// A zero argument means keep the current value. For example, SetMouseSensitivity(0.5f) sets X
    /// to 0.5 and keeps Y. An exact 0 therefore cannot be set through this method. The change goes
    /// to PlayerPrefs only; the save file is not rewritten.
    /// </summary>
    public static void SetMouseSensitivity(this GameData gameData, float x = 0, float y = 0)
    {
        if (x == 0)
        {
            x = gameData.MouseSensitivity.X;
        }
        if (y == 0)
        {
            y = gameData.MouseSensitivity.Y;
        }
        gameData.MouseSensitivity.X = x;
        gameData.MouseSensitivity.Y = y;

        PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_X, gameData.MouseSensitivity.X);
        PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_Y, gameData.MouseSensitivity.Y);
        PlayerPrefs.Save();
    }

    public static SoundLevels GetSoundLevels(this GameData gameData)
    {
        return gameData.soundLevels;
    }
    /// <summary>
    /// A null argument keeps the current volume. The range checks run in order, so
    /// SetSoundLevels(0.5f, 2f) sets master to 0.5, then throws on music, and PlayerPrefs stays
    /// unchanged.
    /// </summary>
    public static void SetSoundLevels(this GameData gameData, float? masterVolume = null, float? musicVolume = null, float? effectsVolume = null)
    {
        if (masterVolume != null)
        {
            gameData.soundLevels.MasterVolume = masterVolume.Value;
        }
        if (musicVolume != null)
        {
            gameData.soundLevels.MusicVolume = musicVolume.Value;
        }
        if (effectsVolume != null)
        {
            gameData.soundLevels.EffectsVolume = effectsVolume.Value;
        }

        PlayerPrefs.SetFloat(MASTER_VOLUME, gameData.soundLevels.MasterVolume);
        PlayerPrefs.SetFloat(MUSIC_VOLUME, gameData.soundLevels.MusicVolume);
        PlayerPrefs.SetFloat(EFFECTS_VOLUME, gameData.soundLevels.EffectsVolume);
        PlayerPrefs.Save();
    }
    #endregion

    #region Game Progress
    public static int GetHighestLevelCompleted(this GameData gameData)
    {
        return gameData.highestLevelCompleted;
    }
    /// <summary>
    /// Accepts 0 through 6 inclusive. The change rewrites the save file immediately.
    /// </summary>
    public static void SetHighestLevelCompleted(this GameData gameData, int level)
    {
        if (level < 0 || level > 6)
        { // 0,1,2,3,4,5,TestingGround
            throw new ArgumentOutOfRangeException("Level must be between 0 and 5");
        }

        gameData.highestLevelCompleted = level;
        Save(gameData);
    }
    #endregion

    #region Endless Mode
    public static int GetEndlessHighestKillCount(this GameData gameData)
    {
        return gameData.endlessHighestKillCount;
    }
    /// <summary>
    /// Zero is accepted. The value is stored as given, even when it is lower than the current one,
    /// and the file is rewritten at once.
    /// </summary>
    public static void SetEndlessHighestKillCount(this GameData gameData, int killCount)
    {
        if (killCount < 0)
        {
            throw new ArgumentOutOfRangeException("Kill count must be a positive number");
        }

        gameData.endlessHighestKillCount = killCount;
        Save(gameData);
    }
    #endregion

    #region Key Bind Overrides
    /// <summary>
    /// Returns an empty string when no overrides were ever stored.
    /// </summary>
    public static string GetKeyBindOverrides(this GameData gameData)
    {
        if (PlayerPrefs.HasKey(KEY_BIND_OVERRIDES))
        {
            return PlayerPrefs.GetString(KEY_BIND_OVERRIDES);
        }

        return "";
    }

    /// <summary>
    /// Stored in PlayerPrefs only; the save file is not rewritten.
    /// </summary>
    public static void SetKeyBindOverride(this GameData gameData, string keyBindOverride)
    {
        PlayerPrefs.SetString(KEY_BIND_OVERRIDES, keyBindOverride);
        PlayerPrefs.Save();
    }
    #endregion
}
