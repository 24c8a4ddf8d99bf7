/*
 * Loads a text file through a WWW request in a coroutine, then passes the text and the requested
 * path to EventFinishedReadingFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TTFileReader : MonoBehaviour
{
    public Action<String, String> EventFinishedReadingFile;

    public void ReadFileContent(String theFilePath)
    {
        StartCoroutine(LoadFile(theFilePath));
    }

    IEnumerator LoadFile(String theFilePath)
    {
        WWW www = new WWW(theFilePath);

        yield return www;

        // Errors are only logged; the event still fires with whatever text the request returned.
        if (www.error != null)
        {
            Debug.LogError("Cannot load file: " + theFilePath + ". Error: " + www.error);
        }

        var fileContent = www.text;
        if (EventFinishedReadingFile != null)
        {
            EventFinishedReadingFile.Invoke(fileContent, theFilePath);
        }
    }
}
