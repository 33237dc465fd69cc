// The Treasure Shrine's part of the first scene: its button on the free coins screen, and its screen (machine, recorded ball falls, board, drop button).
using UnityEngine;

public static partial class Program
{
    const int ShrineSlots = 6;

    static void LoadShrine()
    {
        // The button on the free coins screen, in the shrine's place there (shown when the shrine is on).
        GameObject place = s_FreeCoins.treasureShrineObj;
        var shrineButton = place.AddComponent<TreasureShrineButtonController>();
        Wire(shrineButton, 0);
        shrineButton.freeCoinsCtrl = s_FreeCoins;
        s_FreeCoins.treasureShrineButton.transform.SetParent(place.transform, false);
        OnClick(s_FreeCoins.treasureShrineButton, shrineButton, "OnClicked");

        // The screen: the machine whose root animator is the panel's, the board, the drop and exit buttons.
        GameObject shrine = Prefab(s_Prefabs, typeof(TreasureShrineUIController));
        TreasureShrineUIController screen = shrine.GetComponent<TreasureShrineUIController>();
        TreasureShrineMachine machine = screen.tsMachine;
        WinomaticPlayback playback = machine.gameObject.AddComponent<WinomaticPlayback>();
        machine.rootAnim = screen.animator;
        Wire(machine, 2);
        machine.rootAnim.runtimeAnimatorController = ShrineAnimations("zoom_out", "winning_chest&board", "zoom_out_jackpot", "winning_chest&board",
            "winning_chest&board_ending", "Idle", "zoom_in_prize", "zoom_prize_idle", "zoom_out_prize", "Idle");
        machine.tsBoard.boardAnimator.runtimeAnimatorController = ShrineAnimations("winnerBoard_show", "winnerBoard_idle");
        OnClick(machine.exitButton.AddComponent<UnityEngine.UI.Button>(), screen, "Hide");
        OnClick(machine.tsDropButton.gameObject.AddComponent<UnityEngine.UI.Button>(), machine, "TryDropBall", -1);
        Activate(machine.tsDropButton.gameObject);
        OnClick(machine.zoomInBtn, machine, "OnZoomInClicked");
        OnClick(machine.zoomOutBtn, machine, "OnZoomOutClicked");
        machine.zoomOutBtn.gameObject.SetActive(false);
        Activate(machine.tsDropButton.coinCostObj);
        machine.tsDropButton.coinText.transform.SetParent(machine.tsDropButton.coinCostObj.transform, false);
        machine.tsDropButton.medallionText.transform.SetParent(machine.tsDropButton.medallionCostObj.transform, false);
        machine.tsBoard.boardUpperText.transform.SetParent(machine.tsBoard.boardText.transform, false);
        machine.tsBoard.boardLowerText.transform.SetParent(machine.tsBoard.boardText.transform, false);
        machine.tsBoard.winningsText.transform.SetParent(machine.tsBoard.boardText.transform, false);
        machine.jackpotAmountText.transform.SetParent(machine.jackpotObj.transform, false);

        // The prizes' places on the board, each with its text and icon, and the icons they may show.
        machine.leftRewardTexts = new UnityEngine.UI.Text[ShrineSlots - 1];
        machine.leftRewardImages = new UnityEngine.UI.Image[ShrineSlots - 1];
        machine.rightRewardTexts = new UnityEngine.UI.Text[ShrineSlots - 2];
        machine.rightRewardImages = new UnityEngine.UI.Image[ShrineSlots - 2];
        for (int i = 0; i < ShrineSlots - 1; i++)
        {
            machine.leftRewardTexts[i] = Create("leftReward" + i, machine.rewardsObj.transform, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
            machine.leftRewardImages[i] = machine.leftRewardTexts[i].gameObject.AddComponent<UnityEngine.UI.Image>();
            Activate(machine.leftRewardTexts[i].gameObject);
            if (i < ShrineSlots - 2)
            {
                machine.rightRewardTexts[i] = Create("rightReward" + i, machine.rewardsObj.transform, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
                machine.rightRewardImages[i] = machine.rightRewardTexts[i].gameObject.AddComponent<UnityEngine.UI.Image>();
                Activate(machine.rightRewardTexts[i].gameObject);
            }
        }
        machine.rewardImages = BlankSprites(4);
        string[] icons = { "icon_coin", "icon_wild", "icon_freePlay", "icon_tikiToken" };
        for (int i = 0; i < icons.Length; i++)
            machine.rewardImages[i].name = icons[i];

        // The ball, which replays a recorded fall into the slot the drop wins: one fall for each slot.
        machine.ball.AddComponent<Rigidbody2D>().isKinematic = true;
        playback.ball = machine.ball.AddComponent<PhysicsPlayback>();
        var falls = ScriptableObject.CreateInstance<PhysicsRecordingData>();
        falls.simulationDeltaTime = 0.02f;
        falls.tracks = new PhysicsRecordingData.Track[ShrineSlots];
        playback.chances = new WinomaticPlayback.Chance[ShrineSlots];
        for (int slot = 0; slot < ShrineSlots; slot++)
        {
            var fall = new PhysicsRecordingData.Track { resultIndex = slot, resultKnownTime = 3f };
            float x = slot - 2.5f;
            for (int k = 0; k <= 6; k++)
            {
                // from the drop place down the pegs, bouncing left and right, into the slot
                float side = k == 6 ? x : (k % 2 == 0 ? 0.5f : -0.5f) + x * k / 6f;
                fall.keyframes.Add(new PhysicsRecordingData.Keyframe { time = k * 0.5f, pos = new Vector3(side, 5f - k * 5f / 6f, 0f) });
            }
            falls.tracks[slot] = fall;
            playback.chances[slot] = new WinomaticPlayback.Chance { rewardIndex = slot };
        }
        playback.ball.data = falls;
        Holder(shrine);
    }

    // An animator controller whose states (each pair: a state and the one that follows it) move on once played.
    static RuntimeAnimatorController ShrineAnimations(params string[] pairs)
    {
        var controller = new RuntimeAnimatorController();
        for (int i = 0; i < pairs.Length; i += 2)
            controller.exitTransitions.Add(pairs[i], pairs[i + 1]);
        return controller;
    }
}
