/// <summary>
/// The game's namespace, which OverlayPopup imports. Nothing it uses is declared in it: the game's
/// classes live in the global namespace, where their other callers find them.
/// </summary>
namespace Zombies
{
}
