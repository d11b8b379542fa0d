namespace WeltaLia
{
    #region Using Statements
    using Microsoft.Xna.Framework;
    #endregion

    /// <summary>
    /// Stores the information that a sprite needs so that it can be transitioned on the screen.
    /// </summary>

    public struct TransitionInfo
    {
        /// <summary>
        /// Each placement has an initial, active and transition-off value; the Interpolate flags
        /// choose which properties animate between them.
        /// </summary>
        public SpriteInfo SpriteInfo;    // Sprite Info to use for the graphical part of this panel

        public Vector2 InitialPosition;            // Initial position if used to initialize the panel or if transitioning on
        public Vector2 ActivePosition;             // The position when active
        public Vector2 TransOffPosition;           // The position we should transition to if we are transitioning off.

        public Vector2 InitialSize;
        public Vector2 ActiveSize;
        public Vector2 TransOffSize;

        public bool InterpolatePosition;
        public bool InterpolateSize;
        public bool InterpolateVisibility;

        /// <summary>
        /// When false, the transition is started by a Tag instead of the manager.
        /// </summary>
        public bool ManagerTransitionOn;             // If true then this is triggered by the manager and not a Tag
        public bool ManagerTransitionOff;
        
        /// <summary>
        /// Lets a sprite carried between screens start where the previous screen left it so there
        /// is no jump.
        /// </summary>
        public bool UseLastScreensFinalPos;          // If true, then we will use the InitialPosition of the previous sprite
        public bool UseLastScreensFinalSize;         // If true then we will use the InitialSize of the previous sprite

        /// <summary>
        /// Marks that matching info was found on the previous screen, so the UseLastScreens flags
        /// can take effect.
        /// </summary>
        public bool FoundInLastScreen;               // If true then we are using the last screens info 
            
    }
}
