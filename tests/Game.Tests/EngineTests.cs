/*
 * Builds a splash scene with a loading bar and a screen-size scaler, then checks that running
 * frames calls their start-up and update code. The bar shows its start position 0.657 as 66%, and
 * a progress above 1 still reads 100%. The background scale changes from 1.3 to 1.2 one frame
 * after the screen size changes.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The stand-in's frame loop drives the project's own components: Start and Update run, and
/// property setters reach the widgets.
/// </summary>
public class EngineTests : TestBase
{
    [Fact]
    public void LoadingBarAndScaleFollowTheFrameLoop ()
    {
        LoadingProgressBar bar = null;
        ScaleForScreenSize scaler = null;
        Scene ("Splash", () =>
        {
            bar = Add<LoadingProgressBar> ("Progress Bar");
            bar.ProgressBar = bar.gameObject.AddComponent<UIProgressBar> ();
            bar.ProgressLabel = Add<UILabel> ("Label", bar.gameObject);
            bar.StartProgressPosition = 0.657f;
            scaler = Add<ScaleForScreenSize> ("Background");
        });
        Engine.Run (2);
        Assert.Equal ("66%", bar.ProgressLabel.text);
        Assert.Equal (0.657f, bar.ProgressBar.value, 3);
        bar.SceneLoadProgress = 1.4f;
        Assert.Equal ("100%", bar.ProgressLabel.text);

        Assert.Equal (1.3f, scaler.transform.localScale.x, 3);
        Screen.width = 960;
        Screen.height = 640;
        Engine.Run (1);
        Assert.Equal (1.2f, scaler.transform.localScale.x, 3);
    }
}
