/*
 * Checks the journal window, fish and monster discovery with its alert banner, weak points in the
 * monster details, and NPC dialogue on the play scene. Private fields are read through Get to find
 * rows, labels, the typed line and the active reply buttons, while clicks and keys are driven
 * directly. Talk moors the boat, starts a conversation and adds a keyboard device, which each talk
 * test removes at its end. Key and Wait advance the scene so typed text and replies can appear
 * between checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Xunit;

/// <summary>J31–J34: the journal window, discovering entries and weak points, and talking to the NPC.</summary>
public class JournalTests : GameTest
{
    [Fact]
    public void TheJournalListsEveryEntryAndShowsOnlyDiscoveredDetails()
    {
        PlayScene scene = PlayScene.Build();
        // The Tuna was discovered in an earlier run; 12.5 shows as "$12.50".
        scene.fishEntries[2].Set("discovered", true);
        // Set writes the private value field before the first frame, so the journal reads 12.5.
        scene.fish[2].Set("value", 12.5f);
        // One frame lets the journal build its rows from the entries before they are read.
        scene.Run(1f / 60f);
        GameObject book = (GameObject)scene.journal.Get("parent");
        GameObject fishPage = (GameObject)scene.journalDetails.Get("fishDetails");
        Text title = (Text)scene.journalDetails.Get("title");
        // An undiscovered entry is listed as ???? instead of its name, so there is one monster row
        // and there are three fish rows.
        Assert.Equal(new[] { "????" }, Rows(scene, "monsterParent"));
        Assert.Equal(new[] { "????", "????", "Tuna" }, Rows(scene, "fishParent"));
        Assert.Equal((false, 1f), (book.activeSelf, Time.timeScale));

        // Opening the journal pauses the game by setting timeScale to 0.
        PlayScene.Click(scene.journalButton, scene.journalButton.gameObject);
        Assert.Equal((true, 0f), (book.activeSelf, Time.timeScale));
        PlayScene.Click(scene.journal, Row(scene, "fishParent", 2));
        Assert.Equal(("Tuna", true), (title.text, fishPage.activeSelf));
        // Mass carries a kg suffix; value carries $ and two decimals.
        Assert.Equal(("12kg", "$12.50"), (Text(scene, "mass"), Text(scene, "value")));
        // An undiscovered row clears the page.
        PlayScene.Click(scene.journal, Row(scene, "fishParent", 0));
        Assert.Equal(("", false), (title.text, fishPage.activeSelf));

        PlayScene.Click(scene.journal, Row(scene, "fishParent", 2));
        PlayScene.Click(scene.closeJournalButton, scene.closeJournalButton.gameObject);
        // Closing restores timeScale 1 and clears the title.
        Assert.Equal((false, 1f, ""), (book.activeSelf, Time.timeScale, title.text));
    }

    [Fact]
    public void ADiscoveryRetitlesItsRowAndShowsTheAlertOnce()
    {
        PlayScene scene = PlayScene.Build();
        scene.Run(1f / 60f);
        Discoverable wreck = new GameObject("Wreck").AddComponent<Discoverable>().Set("entry", scene.monsterEntry);
        Text banner = (Text)scene.discoverAlert.Get("discoverText");
        int heard = 0;
        // Counts OnDiscover events, so the second Discover below can be shown to raise none.
        scene.monsterEntry.OnDiscover += () => heard++;

        // Found with the journal open: the fade in runs on unscaled time, the 2 s hold waits for the game.
        scene.journal.Open();
        wreck.Discover();
        Assert.True(scene.monsterEntry.Discovered);
        Assert.Equal(new[] { "Octopus" }, Rows(scene, "monsterParent"));
        Assert.Equal("Octopus", ((Text)scene.discoverAlert.Get("nameText")).text);
        // With timeScale 0 the fade still advances: about half alpha after 0.5 s means a fade in
        // of about 1 s.
        scene.Run(0.5f);
        Assert.InRange(banner.color.a, 0.45f, 0.55f);
        // Three more seconds of paused time leave it fully shown, because the hold does not count
        // down while paused.
        scene.Run(3f);
        Assert.Equal(1f, banner.color.a);
        scene.journal.Close();
        // After closing, the 2 s hold plus 0.5 s of fade out gives about half alpha; 0.6 s more
        // clears it.
        scene.Run(2.5f);
        Assert.InRange(banner.color.a, 0.4f, 0.6f);
        scene.Run(0.6f);
        Assert.Equal(0f, banner.color.a);

        // A second Discover on a found entry neither shows the banner nor raises OnDiscover.
        wreck.Discover();
        scene.Run(0.1f);
        Assert.Equal((0f, 1), (banner.color.a, heard));
        // Rows gone with the journal leave the entries they showed.
        Object.Destroy(scene.journal.gameObject);
        // Object.Destroy takes effect at the end of the frame, so a frame runs before the check.
        scene.Run(0.1f);
        Assert.Null(scene.fishEntries[0].OnDiscover);
    }

    [Fact]
    public void ALearntWeakPointShowsInTheMonsterDetails()
    {
        PlayScene scene = PlayScene.Build();
        scene.Run(1f / 60f);
        // Discover is called on the entry directly, making its row clickable for details.
        scene.monsterEntry.Discover();
        scene.journal.Open();
        PlayScene.Click(scene.journal, Row(scene, "monsterParent", 0));
        // Each unknown weak point shows as ??? on its own line; there are two here.
        Assert.Equal("???\n???\n", Text(scene, "weakPoints"));

        // Learning the same point twice changes nothing.
        scene.monsterEntry.DiscoverWeakPoint(1);
        scene.monsterEntry.DiscoverWeakPoint(1);
        // The row is clicked again so the details are refilled from the entry.
        PlayScene.Click(scene.journal, Row(scene, "monsterParent", 0));
        Assert.Equal("???\nTentacle tips\n", Text(scene, "weakPoints"));
        Assert.True(((GameObject)scene.journalDetails.Get("monsterDetails")).activeSelf);
    }

    [Fact]
    public void TalkingTypesTheLinesThenTeachesAndOffersReplies()
    {
        // Talk leaves the dialogue open, with the camera look off and the cursor free for the
        // reply buttons.
        PlayScene scene = Talk(out Keyboard keys);
        Text line = (Text)scene.dialogueManager.Get("dialogueText");
        Assert.False(scene.playerCamera.enabled);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));

        // Wait types out the first line; a further second shows nothing is added without input.
        Wait(scene, line, "Ahoy there.");
        scene.Run(1f);
        Assert.Equal("Ahoy there.", line.text);
        Key(scene, keys.anyKey);
        Wait(scene, line, "They say a great octopus sleeps under the reef.");
        Assert.False(scene.monsterEntry.Discovered);

        // The key after the second line discovers the monster, teaches its first weak point and
        // brings up the two replies.
        Key(scene, keys.anyKey);
        Assert.True(scene.monsterEntry.Discovered);
        Assert.Equal(new[] { true, false }, scene.monsterEntry.KnowsWeakPoints);
        GameObject[] replies = Replies(scene);
        Assert.Equal(("Tell me more", "Goodbye"), (Label(replies[0]), Label(replies[1])));

        // Invoking onClick runs the reply without a UI event.
        replies[1].GetComponent<Button>().onClick.Invoke();
        Assert.False(scene.dialogueManager.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Assert.True(scene.playerCamera.enabled && (bool)scene.equipment.Get("canUse"));
        Assert.Null(scene.use.Get("focussed"));
        // The added keyboard is removed so it does not carry over into later tests.
        InputSystem.RemoveDevice(keys);
    }

    [Fact]
    public void TheVoiceBlipsEveryFourthLetterAndAKeyOnlyFinishesTheLine()
    {
        PlayScene scene = Talk(out Keyboard keys);
        Text line = (Text)scene.dialogueManager.Get("dialogueText");
        AudioSource voice = (AudioSource)scene.dialogueManager.Get("source");
        List<int> blips = new List<int>();
        // Pitch is compared each frame; a change marks a blip, and the number of letters shown at
        // that moment is recorded.
        float pitch = voice.pitch;
        for (int i = 0; i < 200 && line.text != "Ahoy there."; i++)
        {
            scene.Run(1f / 60f);
            if (voice.pitch != pitch)
            {
                pitch = voice.pitch;
                blips.Add(line.text.Length);
                Assert.InRange(pitch, 0.95f, 1.05f);
            }
        }
        // Blips come at the 4th and 8th letters of the 11-character "Ahoy there.", each at a pitch
        // between 0.95 and 1.05.
        Assert.Equal(new[] { 4, 8 }, blips);

        // The first line is complete, so this key starts the second. About half a second later
        // that line is only partly typed.
        Key(scene, keys.anyKey);
        scene.Run(0.3f);
        Assert.InRange(line.text.Length, 1, 10);
        // The gamepad's A button counts as a key too.
        Gamepad pad = InputSystem.AddDevice<Gamepad>();
        // The A button finishes the partly typed line at once, but no replies show yet.
        Key(scene, pad.aButton);
        InputSystem.RemoveDevice(pad);
        Assert.Equal("They say a great octopus sleeps under the reef.", line.text);
        Assert.Null(scene.dialogueManager.Get("activeOptions"));

        // "Tell me more" opens the next page, its buttons back in the pool.
        Key(scene, keys.anyKey);
        // After one reply is chosen, both pooled buttons are inactive again.
        GameObject[] first = Replies(scene);
        first[0].GetComponent<Button>().onClick.Invoke();
        Assert.False(first[0].activeSelf || first[1].activeSelf);
        Wait(scene, line, "Strike its eyes with a harpoon.");
        Key(scene, keys.anyKey);
        Assert.Equal("Thanks", Label(Replies(scene)[0]));
        Assert.True(scene.dialogueManager.transform.GetChild(0).gameObject.activeSelf);
        InputSystem.RemoveDevice(keys);
    }

    [Fact]
    public void AnEndedOrReplacedTalkStopsAndLeavesTheNextNPCsTalkAlone()
    {
        PlayScene scene = Talk(out Keyboard keys);
        Text line = (Text)scene.dialogueManager.Get("dialogueText");
        GameObject box = scene.dialogueManager.transform.GetChild(0).gameObject;
        // A copy of the NPC is placed beside the original and given the dialogue that "Tell me
        // more" leads to, so its talk starts at that page.
        DialogueInteraction other = Object.Instantiate(scene.npc.gameObject, scene.npc.transform.parent).GetComponent<DialogueInteraction>();
        other.transform.position += new Vector3(-1.5f, 0f, -1f);
        other.Set("dialogue", scene.dialogue.Options[0].OptionData);

        // The old fisher's talk ends mid-line; the other NPC's talk shows only its own line and reply.
        scene.Run(0.2f);
        // Use during the first talk ends it; aiming at the copy and using it starts the copy's own
        // talk.
        Use(scene);
        scene.Aim(other.transform.position);
        Use(scene);
        Wait(scene, line, "Strike its eyes with a harpoon.");
        // Two keys leave the line as it is and the monster undiscovered, so nothing from the first
        // talk carries over.
        Key(scene, keys.anyKey);
        Key(scene, keys.anyKey);
        Assert.Equal(("Strike its eyes with a harpoon.", false), (line.text, scene.monsterEntry.Discovered));
        Assert.Equal(new[] { "Thanks" }, System.Array.ConvertAll(Replies(scene), Label));

        // Going straight back to the old fisher: his talk runs, the camera look stays off until it ends.
        scene.Aim(scene.npc.transform.position);
        Use(scene);
        Wait(scene, line, "Ahoy there.");
        Assert.True(box.activeSelf && !scene.playerCamera.enabled);
        // Use on the same NPC while its talk runs ends it and turns the camera look back on.
        Use(scene);
        Assert.True(!box.activeSelf && scene.playerCamera.enabled);
        InputSystem.RemoveDevice(keys);
    }

    private static string[] Rows(PlayScene scene, string list)
    {
        Transform parent = (Transform)scene.journal.Get(list);
        string[] titles = new string[parent.childCount];
        for (int i = 0; i < titles.Length; i++)
        {
            titles[i] = Label(parent.GetChild(i).gameObject);
        }
        return titles;
    }

    /// <summary>
    /// Picks a row by index under the named row parent.
    /// </summary>
    private static GameObject Row(PlayScene scene, string list, int index) => ((Transform)scene.journal.Get(list)).GetChild(index).gameObject;

    private static string Text(PlayScene scene, string field) => ((Text)scene.journalDetails.Get(field)).text;

    /// <summary>
    /// Reads the first Text under the object, inactive ones included.
    /// </summary>
    private static string Label(GameObject go) => go.GetComponentInChildren<Text>(true).text;

    /// <summary>
    /// Null while no replies are shown.
    /// </summary>
    private static GameObject[] Replies(PlayScene scene) => (GameObject[])scene.dialogueManager.Get("activeOptions");

    // Moors at the quay, aims at the NPC and uses it, with a keyboard plugged in.
    private static PlayScene Talk(out Keyboard keys)
    {
        PlayScene scene = PlayScene.Build();
        // The boat starts at z 20 and gets a second to settle. Aiming at x 2.7, no higher than
        // 2.8, and using there comes before the NPC is used a second later.
        scene.boat.transform.position = new Vector3(0f, 0f, 20f);
        scene.Run(1f);
        Vector3 eye = scene.camera.transform.position;
        scene.Aim(new Vector3(2.7f, Mathf.Min(eye.y, 2.8f), eye.z));
        Use(scene);
        scene.Run(1f);
        scene.Aim(scene.npc.transform.position);
        Use(scene);
        // The keyboard is added only after the talk starts; the caller removes it.
        keys = InputSystem.AddDevice<Keyboard>();
        return scene;
    }

    private static void Use(PlayScene scene)
    {
        scene.input.Player.UseInteract.Press();
        scene.input.Player.UseInteract.Release();
    }

    private static void Key(PlayScene scene, ButtonControl key)
    {
        key.Press();
        key.Release();
        // The 0.2 s run after press and release lets the dialogue react before the next check.
        scene.Run(0.2f);
    }

    // Runs frames until the line is typed out in full (at most 0.15 s a letter).
    private static void Wait(PlayScene scene, Text line, string whole)
    {
        // 600 frames is 10 s, enough for about 66 letters at 0.15 s each. The assert fails plainly
        // if typing never finishes.
        for (int i = 0; i < 600 && line.text != whole; i++)
        {
            scene.Run(1f / 60f);
        }
        Assert.Equal(whole, line.text);
    }
}
