// Stand-in for NGUI's UISlider: a progress bar the player can drag; it keeps the same value.
public class UISlider : UIProgressBar { }
