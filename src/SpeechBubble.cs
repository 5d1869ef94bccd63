using TMPro;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Text;
using Wizards.Controls;
using Wizards.People;

/// <summary>
/// Base for bubbles that reveal text one space-separated word per timer tick; subclasses decide
/// layout and what happens once the whole line is shown.
/// </summary>
public abstract class SpeechBubble : MonoBehaviour
{
    public TextMeshProUGUI text;
	[FormerlySerializedAs("stalkToUse")]
    public GameObject stalk;
    public RoundedPanel background;
    public RoundedPanel dropShadow;
    public bool useStalk = true;
    /// <summary>
    /// Keeps the bubble at its final size while typing: the unrevealed tail is still laid out but
    /// drawn with zero alpha.
    /// </summary>
    private static readonly bool constantSize = true;
    ManualTimer wordTimer = new ManualTimer(1f);
    float timeBetweenWords = 0.1f;
    float pauseOnPeriod = 0.75f;
    float pauseOnComma = 0.3f;
    public float pauseOnFourDots= 1f;
    float fastMultiplier = 0.66f;
    float slowMultiplier = 1.5f;

    private static readonly string stalkShadowTag = "StalkShadow";

    StringBuilder builder = new StringBuilder();

    protected abstract void OnComplete(bool _skipped);
    protected abstract void UpdateLayout();
	
	protected virtual float startDelay
	{
		get{ return 0; }
	}

	public AudioClip typeSound
	{
		get
		{
			// Falls back to the shared default sound when no clip was passed to SetText.
			if(internalTypeSound == null)
				return Managers.Sound.defaultTypeSound;
			else
			{
				Dev.Log("TypeSounds", internalTypeSound);
				return internalTypeSound;
			}
		}
	}

	private Image stalkShadow;

	protected Wizards.People.ClassData classSO;
	public BubbleAlignment alignment;
	
	public enum BubbleAlignment
	{
		Left, Right, Center
	}
	
	public enum TextSpeed
	{
		Default, Fast, Slow
	}
	
	public bool HasText
	{
		get
		{
			return text.gameObject.activeSelf;
		}
	}
	public float Height
	{
		get
		{
		    if(!gameObject.activeInHierarchy)
		        return 0;

			return GetComponent<RectTransform>().rect.height;
		}
	}
	TextSpeed textSpeed = TextSpeed.Default;
	string eventualText;
	string[] words;
	int wordIndex;
	bool skipped;
    protected ManualTimer shadowFadeTimer = new ManualTimer(0.3f);
	bool updateLayoutNextFrame;
    protected AudioClip internalTypeSound;

    protected bool awakeRun;
    
    /// <summary>
    /// The flag guards against a second run, since SetText may call Awake before Unity does.
    /// </summary>
    protected virtual void Awake()
    {
        if (awakeRun)
            return;

        awakeRun = true;
    }

	protected virtual void ApplyAlignment()
	{
        //Destroy any vestigial shaodws if necessary (it doesn't destroy itself on scene change because it's been parented)
        if (stalkShadow == null)
        {
            GameObject[] shadows = ExtensionMethods.GetChildrenWithTag(gameObject, stalkShadowTag);
            foreach (var sh in shadows)
            {
                sh.SetActive(false);
                Destroy(sh);
            }
        }
        else
        {
            stalkShadow.gameObject.SetActive(false);
            Destroy(stalkShadow.gameObject);
            stalkShadow = null;
        }
        
		// Assumes a VerticalLayoutGroup on this object; without one the alignment lines below
		// throw.
		var group = GetComponent<VerticalLayoutGroup>();

        SetStalkActive();
        if(alignment == BubbleAlignment.Left)
        	group.childAlignment = TextAnchor.UpperLeft;
        if(alignment == BubbleAlignment.Right)
        	group.childAlignment = TextAnchor.UpperRight;
        if(alignment == BubbleAlignment.Center)
        	group.childAlignment = TextAnchor.UpperCenter;
	}
	
	protected virtual GameObject SetStalkActive()
	{
        if (stalk != null)
        {
            stalk.SetActive(useStalk);	
        }
			
        //When SetStalkActive is called, we're also recreating the stalk shadow
        if (stalk != null && useStalk)
        {
            //If stalk shadow isn't null, it's destroyed above in ApplyAlignment
            if (stalkShadow == null)
            {
                // The shadow is a copy of the stalk under the same parent, tagged so stray copies
                // can be found and destroyed later.
                stalkShadow = Instantiate(stalk, stalk.transform.parent).GetComponent<Image>();
                stalkShadow.tag = stalkShadowTag;
            }

            //Copy color and position
            stalkShadow.color = text.color;
            // Offset 2 right and 2 down from the stalk; moving it to first sibling draws it behind
            // the stalk.
            stalkShadow.transform.position = stalk.transform.position + new Vector3(2, -2);
            stalkShadow.transform.SetAsFirstSibling();
        }

        //Even when it's not null, it might not be visible
        if (!useStalk)
			HideStalk();
        
		return stalk;
	}

	public virtual void HideStalk(bool _keepShadow = false)
	{
		if (stalk != null)
			stalk.SetActive(false);

		if (dropShadow != null && !_keepShadow )
			dropShadow.gameObject.SetActive(false);

        //This ensures the shadow is deleted, even if staying in the title card
        if(stalkShadow != null)
        {
            stalkShadow.gameObject.SetActive(false);
            Destroy(stalkShadow.gameObject);
            stalkShadow = null;
        }
    }

    public void SetText(string _text, bool _instant, AudioClip _typeSound) {
        SetText(_text, _instant, TextSpeed.Default, _typeSound);
    }

	/// <summary>
	/// Instant text completes at once and reports not skipped; otherwise typing starts after
	/// startDelay. Either way the shadow fades in again from zero.
	/// </summary>
	public virtual void SetText(string _text, bool _instant = false, TextSpeed _speed = TextSpeed.Default, AudioClip _typeSound = null)
	{
		internalTypeSound = _typeSound;

		if (!awakeRun)
			Awake();
			
		if(_instant)
		{
			text.text = _text;
			eventualText = _text;	
			
			wordTimer.Stop();
            textSpeed = _speed;
			UpdateLayout();
			OnComplete(false);
			// Layout runs now and once more next frame, so it also catches sizes that only settle
			// after this frame.
			updateLayoutNextFrame = true;
		}
		else
		{
			if(constantSize)
				text.text = "<alpha=#00>" + _text;
			else
				text.text = "";
				
			eventualText = _text;
	        // Splits only on single spaces, so double spaces give empty words that still take a
	        // tick each.
	        words = _text.Split(new char[] { ' ' });
	        wordTimer.SetAndStart(startDelay);
            textSpeed = _speed;
		}
		
		shadowFadeTimer.Start();
		SetShadowAlpha(0);
	}

    private void SetShadowAlpha(float _alpha)
    {
        if(dropShadow != null)
        {
            dropShadow.color = dropShadow.color.WithChangedAlpha(_alpha);
            if(stalkShadow != null)
            {
                stalkShadow.color = dropShadow.color;
            }
        }
    }

    protected virtual void Update()
	{
		if(updateLayoutNextFrame)
		{
			updateLayoutNextFrame = false;
			UpdateLayout();
		}

		if(shadowFadeTimer.started)
		{
            SetShadowAlpha(shadowFadeTimer.FractionProgressed());
			if(shadowFadeTimer.Complete)
				shadowFadeTimer.Stop();
		}

		// Each tick reveals the word at wordIndex, then schedules the next one with a delay that
		// depends on its punctuation.
		if(wordTimer.Complete)
		{
            if (wordIndex < words.Length)
			{

				text.text = GenerateText();

                bool playSound = true;
                float wordDelay = 0;

                Managers.Sound.PlaySound(typeSound, SoundType.DialogueTyping);
						
				// The last word never adds a punctuation pause, so OnComplete follows after only
				// the base gap.
				if(wordIndex < words.Length-1)
				{
					// Four dots are checked before the single period so they get the longer pause
					// and no speed scaling.
					if(words[wordIndex].Contains("...."))
                    {
                        wordDelay = pauseOnFourDots;
                        playSound = false;
                    }
					else if(words[wordIndex].Contains(".") || words[wordIndex].Contains(":") || words[wordIndex].Contains("?") || words[wordIndex].Contains("!"))
						wordDelay = pauseOnPeriod;
					else if(words[wordIndex].Contains(","))
						wordDelay = pauseOnComma;
				}
				
				// Example: a word ending in a comma at Fast speed waits (0.1 + 0.3) * 0.66 = 0.264
				// s, then that is scaled by the global word multiplier.
				float thisWordTime = timeBetweenWords + wordDelay;
				
                if(playSound)
                {
				    if(textSpeed == TextSpeed.Fast)
					    thisWordTime *= fastMultiplier;
				    else if(textSpeed == TextSpeed.Slow)
					    thisWordTime *= slowMultiplier;
                }
				
				wordTimer.SetAndStart(thisWordTime * Managers.DialogSpeed.WordMultiplier);
				wordIndex += 1;
			}
			else
			{
			    wordTimer.Stop();
			    // Reports whether the line was cut short by a skip rather than typed out in full.
			    OnComplete(skipped);
			}
			
			UpdateLayout();
		}

		// Skipping jumps straight to the full text; OnComplete still comes from the next timer
		// tick, with skipped set to true.
		if(words != null && wordIndex < words.Length)
		{
            var fastSkip = false;
            if (Managers.ClickPriority.Request(ClickPriority.speechBubbleCompletePriority) && Managers.Input.ControlDown("SkipLine"))
            {
                Dev.Log("FastSkip", "LineSkip detected by bubbble");
                fastSkip = true;
            }

            if (Managers.Conversation.fastSkipping)
            {
                fastSkip = true;
                Dev.Log("FastSkip", "Bubble knows we're fast skipping");
            }

            if (fastSkip)
			{
                Dev.Log("FastSkip", "autofinish text");
				text.text = eventualText;
				wordIndex = words.Length;
				UpdateLayout();
				skipped = true;
			}
		}
	}
	
	string GenerateText()
	{
		builder.Clear();
		
		// With constantSize on, every word is appended, and the alpha tag after the current word
		// hides all the words that follow.
		for (int i = 0; i < words.Length; i++) 
		{
		    // The literal token NewLine in a word becomes a line break, and no space is added
		    // after a word that is only a break.
		    string word = words[i].Replace("NewLine", "\n");
		    builder.Append(word);
		    if (i == wordIndex)
		    {
		        if (!constantSize)
		            break;
		        else
		            builder.Append("<alpha=#00>");
		    }
		    
            if (i != words.Length - 1 && word != "\n")
                builder.Append(" ");

        }

		return builder.ToString();
	}
}
