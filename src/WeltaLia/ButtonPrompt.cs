/*
 * Builds a small button icon for an on-screen prompt from a label and a controller button. The
 * button is turned into a sprite name, and the sprite is drawn at 0.3 scale from the shared
 * interface dictionary.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WeltaLia
{
  /// <summary>
  /// Pairs a label with the sprite of a controller button.
  /// </summary>
  public struct ButtonPrompt
  {
    public string Name;
    public SpriteInfo ButtonSpriteInfo;

    public ButtonPrompt(string name, Buttons button)
    {
      Name = name;
      // A struct constructor must assign every field before it can call an instance method. This
      // assignment lets _SetupButtonInfo be called, even though that method replaces the object
      // anyway.
      ButtonSpriteInfo = new SpriteInfo();
      _SetupButtonInfo(button);
    }

    private void _SetupButtonInfo(Buttons button)
    {
      ButtonSpriteInfo = new SpriteInfo();
      // A scale of 0.3 on both axes, because Vector2.One times 0.3 gives (0.3, 0.3).
      ButtonSpriteInfo.Size = Vector2.One * 0.3f;
      ButtonSpriteInfo.UseBaseInterfaceDictionary = true;
      // Only A, B, X and Y get a sprite name. Any other button leaves SpriteName as the new
      // SpriteInfo gives it.
      switch (button)
      {
        case Buttons.A:
          ButtonSpriteInfo.SpriteName = "A";
          break;
        case Buttons.B:
          ButtonSpriteInfo.SpriteName = "B";
          break;
        case Buttons.X:
          ButtonSpriteInfo.SpriteName = "X";
          break;
        case Buttons.Y:
          ButtonSpriteInfo.SpriteName = "Y";
          break;
      }
    }
  }
}
