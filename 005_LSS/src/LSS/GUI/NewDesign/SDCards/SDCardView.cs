/*
 * SD card view whose ViewModel property always returns null.
 */
namespace LSS.GUI.NewDesign.SDCards;

public class SDCardView : ShellView
{
    public SDCardViewModel? ViewModel => null;
}
