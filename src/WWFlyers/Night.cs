/*
 * Switches scene lighting between a day look and a dark night palette. Set captures the day sun,
 * ambient and fog values the first time night is turned on in a scene, overwrites them, and
 * restores them when night is turned off. Hook clears the flag, the saved values and the sun
 * reference on every scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace WWFlyers {
/// <summary>Night mode: re-colors the sun, ambient light and fog to a dark night palette, saving the day values
/// and restoring them when switched off. Reset on scene load.</summary>
public static class Night {
  public const int SkyIndex = 5;
  public static bool On { get; private set; }
  public static readonly Color RoadTint = new Color(0.07f, 0.065f, 0.07f, 1f);

  private static Light sun;
  private static Color sunCol;
  private static Color fogCol;
  private static Color aSky, aEq, aGr;
  private static float sunInt;
  private static Quaternion sunRot;
  private static bool saved;

  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
  static void Hook() {
    // On is reset without restoring anything, since the new scene brings its own lighting;
    // clearing sun forces a fresh lookup of RenderSettings.sun.
    SceneManager.sceneLoaded += (sc, mode) => { On = false; saved = false; sun = null; };
  }

  public static void Set(bool on) {
    // Repeating the current state returns here, so the save step and ApplyNight run only on a real
    // change.
    if (on == On) return;
    On = on;
    // In batch mode only the flag changes, and other code can still read On.
    if (Application.isBatchMode) return;
    if (sun == null) sun = RenderSettings.sun;
    if (on) {
      // saved stays true after switching back to day, so later switches to night reuse the first
      // captured values.
      if (!saved) {
        saved = true;
        fogCol = RenderSettings.fogColor;
        aSky = RenderSettings.ambientSkyColor; aEq = RenderSettings.ambientEquatorColor; aGr = RenderSettings.ambientGroundColor;
        if (sun != null) { sunCol = sun.color; sunInt = sun.intensity; sunRot = sun.transform.rotation; }
      }
      // a dim cool-blue sun, dark ambient light and near-black fog
      if (sun != null) { sun.color = new Color(0.55f, 0.66f, 1f); sun.intensity = 0.2f; sun.transform.rotation = Quaternion.Euler(34f, 180f, 0f); }
      RenderSettings.ambientSkyColor = new Color(0.05f, 0.065f, 0.115f);
      RenderSettings.ambientEquatorColor = new Color(0.03f, 0.04f, 0.07f);
      RenderSettings.ambientGroundColor = new Color(0.012f, 0.012f, 0.02f);
      RenderSettings.fogColor = new Color(0.01f, 0.015f, 0.035f);
    } else if (saved) {
      if (sun != null) { sun.color = sunCol; sun.intensity = sunInt; sun.transform.rotation = sunRot; }
      RenderSettings.ambientSkyColor = aSky;
      RenderSettings.ambientEquatorColor = aEq;
      RenderSettings.ambientGroundColor = aGr;
      RenderSettings.fogColor = fogCol;
    }
    // Reached on both the night and the day switch.
    RoadScenery.ApplyNight();
  }
}
}
