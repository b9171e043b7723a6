/// <summary>
/// Controller of the real-mode game hall, on "UI Root (2D)" of the Gamehall scene.
/// </summary>
public class GameHallController : BaseController
{
}
