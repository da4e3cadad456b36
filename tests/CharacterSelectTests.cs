/*
 * Each test signs a new user up through the menu, then drives the character select window with
 * typed clicks: browsing skins and slots, creating, selecting and deleting characters, and a name
 * the server refuses. Results are checked on screen and in GameClient.CurrentProfile, which the
 * server's profile updates change.
 */
using Example;
using UnityEngine;
using Xunit;

// Character select (the rename is in PurchaseTests): UICharacter in the menu
// scene, its buttons clicked as typed commands, against GameServer in the master scene; a new profile
// has one slot, skin 0 and no rename allowance.
public class CharacterSelectTests : MenuSession
{
    /// <summary>
    /// Starts from a reset engine loop with a registered, confirmed and logged-in account.
    /// </summary>
    void SignedUp(string username)
    {
        EngineLoop.Reset();
        Open();
        RegisterAndConfirm(username, "secret123");
    }

    // Create enters the skin browser, Next steps to the skin, and the second Create sends the name.
    static void Create(string name, int skin = 0)
    {
        Do("click buttonCreate");
        Sees("characterName: []");
        for (int i = 0; i < skin; i++)
        {
            Do("click buttonNext");
        }
        Do("type characterName " + name);
        Do("click buttonCreate");
    }

    /// <summary>
    /// Each line must be among the screen's current lines.
    /// </summary>
    static void Shows(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.Contains(line, ScreenText.Lines());
        }
    }

    static void Hides(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.DoesNotContain(line, ScreenText.Lines());
        }
    }

    [Fact]
    public void BrowseTheSkinsAndTheSlotsAndSelectACharacter()
    {
        SignedUp("ada");
        Do("click buttonCreate");
        Sees("textTop: Survivor");
        // Previous is disabled on the first skin and Next on the last, bounding the four skins.
        Assert.True(UICharacter.instance.buttonPrevious.isDisabled);
        Do("click buttonNext");
        Sees("textTop: Medic");
        Do("click buttonNext");
        Sees("textTop: Soldier");
        Do("click buttonNext");
        Sees("textTop: Engineer");
        Assert.True(UICharacter.instance.buttonNext.isDisabled);
        Do("click buttonCancel");
        Sees("textBottom: Character Slot 1");

        Create("Ripley");
        Sees("textBottom: Ripley");
        // Next moves past Ripley to the second slot.
        Do("click buttonNext");
        Sees("textBottom: Character Slot 2");
        Do("click buttonPrevious");
        Sees("textBottom: Ripley");
        Do("click buttonSelect");
        Sees("buttonPlay: PLAY");
        Hides("textBottom: Ripley", "buttonSelect: SELECT");
        Assert.Equal("Ripley", GameClient.CurrentCharacter.name);
    }

    [Fact]
    public void CreateSendsTheNameAndSkinAndTheProfileUpdateShowsTheCharacter()
    {
        SignedUp("bea");
        Do("click buttonCreate");
        Sees("characterName: []");
        // Create stays disabled until a name is typed.
        Assert.True(UICharacter.instance.buttonCreate.isDisabled);
        Do("type characterName Ripley");
        Assert.False(UICharacter.instance.buttonCreate.isDisabled);
        Do("click buttonCreate");

        Sees("textBottom: Ripley");
        Shows("buttonSelect: SELECT", "buttonRename: RENAME", "buttonDelete: DELETE");
        Hides("characterName: [Ripley]");
        CharacterLive c = Assert.Single(GameClient.CurrentProfile.characters);
        Assert.Equal("Ripley", c.name);
        Assert.Equal(0, c.appearanceIndex);
        // The new character comes with its starter weapon equipped.
        Assert.Equal(4301, c.equippedWeaponHashID);
    }

    [Fact]
    public void DeleteNeedsByeByeTypedExactly()
    {
        SignedUp("dee");
        Create("Ripley");
        Sees("textBottom: Ripley");
        Do("click buttonDelete");
        Sees("messageTitle: Delete Character!");
        // Lower-case "bye bye" is not the confirmation: the box closes and, even after 60 more
        // frames, the character is still there.
        Do("type messageInput bye bye");
        Do("click messageOK");
        Until(() => !UIMessage.isVisible, "closed delete box");
        Frames(60);
        Shows("textBottom: Ripley");
        Assert.Single(GameClient.CurrentProfile.characters);

        Do("click buttonDelete");
        Sees("messageTitle: Delete Character!");
        // The exact capitalisation deletes the character and frees the slot.
        Do("type messageInput Bye Bye");
        Do("click messageOK");
        Sees("textBottom: Character Slot 1");
        Shows("buttonCreate: CREATE");
        Hides("buttonSelect: SELECT");
        Assert.Empty(GameClient.CurrentProfile.characters);
    }

    [Fact]
    public void ANameWithAListedWordIsRefusedWithTheServersMessage()
    {
        SignedUp("eve");
        // The server refuses the name and the typed name stays in the field.
        Create("CrapLord");
        ErrorIs("Name contains forbidden words, please choose another");
        Shows("characterName: [CrapLord]");
        Assert.Empty(GameClient.CurrentProfile.characters);
    }
}
