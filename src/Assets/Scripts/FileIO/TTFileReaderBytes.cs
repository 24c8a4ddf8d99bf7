/*
 * Loads a file's bytes through a WWW request in a coroutine, then raises EventFinishedReadingFile
 * with the bytes, the path and the deck name given at the start. Errors are logged, but the event
 * still fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TTFileReaderBytes : MonoBehaviour
{
    private string itsDeckName = "";
    public Action<byte[], String, String> EventFinishedReadingFile;

    public void ReadFileContent(String theFilePath, String theDeckName)
    {
        // Kept in a field and read when the load ends, so a second call before the first finishes
        // would report both files with the newer name.
        itsDeckName = theDeckName;
        StartCoroutine(LoadFile(theFilePath));
    }

    IEnumerator LoadFile(String theFilePath)
    {
        WWW www = new WWW(theFilePath);

        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Cannot load file: " + theFilePath + ". Error: " + www.error);
        }

        var fileContent = www.bytes;
        if (EventFinishedReadingFile != null)
        {
            EventFinishedReadingFile.Invoke(fileContent, theFilePath, itsDeckName);
        }
    }
}
