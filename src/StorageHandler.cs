/*
 * Static file helpers rooted at Application.persistentDataPath. They save and load objects with
 * BinaryFormatter as "<name>.bin", read raw bytes, write and read text as "<name>.txt", and list
 * or delete files. The .bin and .txt helpers add their extension themselves, while LoadFile,
 * DeleteFile and RemoveFile use the name exactly as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class StorageHandler : MonoBehaviour
{
	public static void SaveData(object objectToSave, string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName + ".bin";
		BinaryFormatter binaryFormatter = new BinaryFormatter();
		using FileStream fileStream = new FileStream(path, FileMode.Create);
		binaryFormatter.Serialize(fileStream, objectToSave);
		fileStream.Close();
	}

	public static object LoadData(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName + ".bin";
		try
		{
			if (File.Exists(path))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				using FileStream fileStream = new FileStream(path, FileMode.Open);
				// A zero-length file returns null up front instead of being passed to Deserialize.
				if (fileStream.Length == 0L)
				{
					fileStream.Close();
					return null;
				}
				object result = binaryFormatter.Deserialize(fileStream);
				fileStream.Close();
				return result;
			}
		}
		catch (Exception ex)
		{
			// Any IO or deserialization error is logged and reported as null, the same result as a
			// missing file.
			Debug.Log("Load data exception: " + ex.Message);
			return null;
		}
		return null;
	}

	public static byte[] LoadFile(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		try
		{
			if (File.Exists(path))
			{
				FileStream fileStream = new FileStream(path, FileMode.Open);
				byte[] bytes = new byte[fileStream.Length];
				int remaining = (int)fileStream.Length;
				int offset = 0;
				// Read may return fewer bytes than requested, so this loops until the buffer is
				// full. A return of 0 stops the loop early and leaves the remaining bytes as zero.
				while (remaining > 0)
				{
					int read = fileStream.Read(bytes, offset, remaining);
					if (read == 0)
					{
						break;
					}
					offset += read;
					remaining -= read;
				}
				fileStream.Close();
				return bytes;
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Load data exception: " + ex.Message);
			return null;
		}
		return null;
	}

	public static void DeleteFile(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		try
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Load data exception: " + ex.Message);
		}
	}

	public static void WriteString(string fileName, string text)
	{
		StreamWriter streamWriter = new StreamWriter(Application.persistentDataPath + "/" + fileName + ".txt");
		streamWriter.Write(text);
		streamWriter.Close();
	}

	public static string ReadString(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName + ".txt";
		if (!File.Exists(path))
		{
			// A missing file reads as an empty string, not null.
			return "";
		}
		StreamReader streamReader = new StreamReader(path);
		string result = streamReader.ReadToEnd();
		streamReader.Close();
		return result;
	}

	public static List<string> GetSavedFiles()
	{
		List<string> names = new List<string>();
		// Returns bare file names without directories, covering files of any extension.
		FileInfo[] files = new DirectoryInfo(Application.persistentDataPath).GetFiles("*.*");
		foreach (FileInfo fileInfo in files)
		{
			names.Add(fileInfo.Name);
		}
		return names;
	}

	public static void RemoveFile(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		if (File.Exists(path))
		{
			File.Delete(path);
			Debug.LogWarning("File " + path + " deleted");
		}
	}
}
