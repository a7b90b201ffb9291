/*
 * Routes the Android back key through two parallel stacks, one of screen states and one of back
 * handlers. SetStateWithDelegate pushes to both together and PopStack pops both together. Update
 * calls the top handler when Escape is released, unless that handler is null or a Chartboost
 * interstitial is showing. Init seeds both stacks with BOOT_BASE and a null handler, so the bottom
 * entry never reacts to back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ChartboostSDK;

public class NoodleBackHandler : SingletonMonoBehaviour<NoodleBackHandler>
{

	Stack<State> stateStack;
	Stack<BackDelegate> delegateStack;
	Dictionary<State, BackDelegate> _backHandlers;
	
	bool chartboostUp;
	
	public delegate void BackDelegate();

	public enum State
	{
		BOOT_BASE,
		TITLE_SCREEN,
		OVERLAY_POPUP,
		OVERWORLD,
		LEVEL,
		LEVEL_FAIL_OVERLAY,
		LEVEL_SUCCESS_OVERLAY,
		WEB_VIEW
	}
	
	public static State GetState ()
    {
		return Instance.getState();
	}
	
	public static void PopStack() {
		Instance.popStack();
	}
	
	public static void SetStateWithDelegate(State state, BackDelegate backDelegate)
	{
		Instance.setState(state);
		Instance.setBackButtonDelegateForState(backDelegate, state);
	}
	
	void Update ()
    {
		State currentState = this.getState();
		// Peek throws on an empty stack, so the BOOT_BASE entry must never be popped.
		BackDelegate currentDelegate = delegateStack.Peek();
		
		if(Input.GetKeyUp(KeyCode.Escape) && (currentDelegate != null) && !chartboostUp) {
			Debug.Log("********NoodleBackHandler back pressed");
			// A handler may pop the stack itself, as OverlayPopup's Dismiss does through PopStack.
			// The state logged next is then the one below.
			currentDelegate();
			Debug.Log("Final State: "+getState().ToString());
		}
	}
	
	protected override void Init ()
    {
		Debug.Log("********NoodleBackHandler Init");
		this.stateStack = new Stack<State>();
		this.delegateStack = new Stack<BackDelegate>();
		this._backHandlers =
            new Dictionary<State, BackDelegate>(Enum.GetValues(typeof(State)).Length);
		
		this.chartboostUp = false;
		Chartboost.didDisplayInterstitial += (CBLocation location) => {
			  chartboostUp = true;
		};
		Chartboost.didDismissInterstitial += (CBLocation location) => {
			  chartboostUp = false;
		};
		
		// BOOT_BASE sits at the bottom of the state stack, with no handler.
		this.setState(State.BOOT_BASE);
		this.setBackButtonDelegateForState(null, State.BOOT_BASE);
	}
	
	public static void showExitDialog ()
    {
		Debug.Log("NoodleBackHandler - showExitDialog");
		GenericPopup.ShowConfirmation("Exit", "Are you sure you want to exit?", 
        () => {
			Application.Quit();
		}, () => {
			 Debug.Log("GenericPopup Exit Delegate");
		}, false);
	}
	
	State getState ()
    {
		return this.stateStack.Peek();
	}
	
	void popStack() {
		stateStack.Pop();
		delegateStack.Pop();
		Debug.Log("Popped state stack to "+getState().ToString());
	}
	
	void setState (State state)
    {
		Debug.Log("NoodlebackHandler setSate: "+state);
		this.stateStack.Push(state);
	}
	
	/// <summary>
	/// The state argument is not used. A handler belongs to its state only by stack position, so it
	/// must be pushed right after setState.
	/// </summary>
	void setBackButtonDelegateForState(BackDelegate backDelegate, State state)
    {
		this.delegateStack.Push(backDelegate);
	}
}
