/*
 * View-model contract the minimap view calls when Play is clicked.
 */
using QuameVio.Windowing;

public interface IMinimapViewModel : IViewModel
{
    void HandlePlayButtonClicked();
}
