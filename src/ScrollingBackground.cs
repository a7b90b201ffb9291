/*
 * Scrolls a row of sprites left each frame. Any sprite that passes offset1 wraps back to offset2
 * and takes the sprite name set by TransitionNewSprite, so a new look appears piece by piece as
 * the sprites wrap.
 */
using UnityEngine;

public class ScrollingBackground : MonoBehaviour
{
	public UISprite[] backgrounds;
	public float     offset1;
	public float     offset2;
	public float     scrollRate;
	public float	 speedFactor = 1.0f;
	
	string transitionSprite;
	
	public void TransitionNewSprite (string sprite)
    {
        this.transitionSprite = sprite;
	}
	
	void SetSprite(ref UISprite uiSprite, string spriteName)
    {
		var sprite = uiSprite.atlas.GetSprite(spriteName);
		
		// A name missing from the atlas leaves the sprite unchanged.
		if( sprite != null ) {
			uiSprite.spriteName = spriteName;
		}
	}
	
	void Update ()
    {
		// With scrollRate 100 and speedFactor 1 at 60 fps, each sprite moves about 1.67 units per
		// frame.
		float distance = scrollRate * Time.deltaTime * this.speedFactor;
		var positions = new Vector3[this.backgrounds.Length];
        for (var i = 0; i < this.backgrounds.Length; i++)
        {
            positions[i] = this.backgrounds[i].transform.localPosition;
            positions[i].x -= distance;
            if (positions[i].x < this.offset1)
            {
                positions[i].x = this.offset2;
                this.SetSprite(ref this.backgrounds[i], this.transitionSprite);
            }
            this.backgrounds[i].transform.localPosition = positions[i];
		}
	}
}
