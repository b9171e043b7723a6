/// <summary>
/// Controller of the demo game hall, on "UI Root (2D)" of the GamehallDemo scene.
/// </summary>
public class GameHallControllerDemo : BaseController
{
}
