/*
 * Adds no members and inherits all behaviour from TTCamera.
 */
using UnityEngine;

public class TTCameraFullscreen : TTCamera
{
}
