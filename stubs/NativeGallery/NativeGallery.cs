// Stand-in for yasirkula's NativeGallery and NativeCamera: the device gallery and camera are not opened;
// they hand in the image file that the setting StandInImagePath names (null = the user cancelled), through
// the callback, as the plug-ins hand in the path of the picked or taken picture.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    /// <summary>Setting: the image file the gallery answers with; null means cancelled.</summary>
    public static string StandInImagePath = null;

    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public enum PermissionType
    {
        Read = 0,
        Write = 1
    }

    public enum MediaType
    {
        Image = 1,
        Video = 2,
        Audio = 4
    }

    public delegate void MediaPickCallback(string path);

    public static Permission CheckPermission(PermissionType permissionType, MediaType mediaTypes)
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission(PermissionType permissionType, MediaType mediaTypes)
    {
        return Permission.Granted;
    }

    /// <summary>Hands StandInImagePath (null when unset or missing) to theCallback.</summary>
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        if (callback != null)
        {
            callback(GetStandInPath(StandInImagePath));
        }
        return Permission.Granted;
    }

    /// <summary>Reads the image file at imagePath into a new texture; null if it cannot be read.</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
        {
            return null;
        }
        Texture2D aTexture = new Texture2D(2, 2);
        if (!aTexture.LoadImage(File.ReadAllBytes(imagePath)))
        {
            Object.Destroy(aTexture);
            return null;
        }
        return aTexture;
    }

    internal static string GetStandInPath(string thePath)
    {
        if (string.IsNullOrEmpty(thePath) || !File.Exists(thePath))
        {
            return null;
        }
        return thePath;
    }
}

public static class NativeCamera
{
    /// <summary>Setting: the image file the camera answers with; null means cancelled.</summary>
    public static string StandInImagePath = null;

    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public delegate void CameraCallback(string path);

    public static Permission CheckPermission(bool isPicturePermission = true)
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission(bool isPicturePermission = true)
    {
        return Permission.Granted;
    }

    /// <summary>Hands StandInImagePath (null when unset or missing) to theCallback.</summary>
    public static Permission TakePicture(CameraCallback callback, int maxSize = -1, bool saveAsJPEG = true)
    {
        if (callback != null)
        {
            callback(NativeGallery.GetStandInPath(StandInImagePath));
        }
        return Permission.Granted;
    }
}
