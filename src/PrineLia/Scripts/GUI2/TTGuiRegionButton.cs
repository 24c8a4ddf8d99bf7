/*
 * A button that carries the server region it stands for, for its handlers to read.
 */
using UnityEngine;





public class TTGuiRegionButton : TTGuiButton
{

    public ServerRegion itsRegion;

}
