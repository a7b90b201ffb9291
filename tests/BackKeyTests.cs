/*
 * Pushes two back-key handlers onto NoodleBackHandler's stack and checks that Escape runs only the
 * top one, that PopStack exposes the state below, and that an empty stack leaves Escape harmless.
 */
using UnityEngine;
using Xunit;

public class BackKeyTests
{
	[Fact]
	public void BackRunsTheTopHandlerAndPopGoesBackToThePreviousState()
	{
		Harness.Start();
		int title = 0, popup = 0;
		NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.TITLE_SCREEN, () => title++);
		NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.OVERLAY_POPUP, () => popup++);

		Harness.Press(KeyCode.Escape);
		Assert.Equal(1, popup);
		Assert.Equal(0, title);

		NoodleBackHandler.PopStack();
		Assert.Equal(NoodleBackHandler.State.TITLE_SCREEN, NoodleBackHandler.GetState());
		Harness.Press(KeyCode.Escape);
		Assert.Equal(1, title);

		// A LEVEL state with a null delegate is now on top, so Escape runs nothing and the title
		// count stays 1.
		NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.LEVEL, null);
		Harness.Press(KeyCode.Escape);
		Assert.Equal(1, title);

		// Every handler popped: back at the boot state, back does nothing and nothing fails.
		NoodleBackHandler.PopStack();
		NoodleBackHandler.PopStack();
		Harness.Press(KeyCode.Escape);
		Assert.Equal(NoodleBackHandler.State.BOOT_BASE, NoodleBackHandler.GetState());
		Assert.Empty(Engine.Exceptions);
	}
}
