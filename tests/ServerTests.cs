using System;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter.Server;

/// <summary>GameServer.cs against the server stand-in started in process: sign-up, rename, the sign-up check, leaderboards.</summary>
public class ServerTests : IDisposable
{
    readonly GameServerStandIn _server = GameServerStandIn.Start();
    readonly string _dataDir = TestSetup.FreshEngine();

    public ServerTests() { WWW.proxy = _server.url; }

    public void Dispose()
    {
        WWW.proxy = null;
        _server.Dispose();
    }

    /// <summary>Makes the call and runs frames until it answers: (result, error).</summary>
    static (T, string) Call<T>(Action<Action<T>, Action<string>> call) where T : class
    {
        T result = null;
        string error = null;
        // Only one callback is expected to fire, so the returned tuple holds either the result or
        // the error and leaves the other null.
        call(r => result = r, e => error = e);
        // Ten seconds of engine time is allowed before the test fails for a missing answer.
        Assert.True(Engine.RunUntil(() => result != null || error != null, 10));
        return (result, error);
    }

    [Fact]
    public void SignUpStoresUserIdAndRenameReturnsServersName()
    {
        var (user, error) = Call<ServerResponseCreateUser>((ok, fail) => GameServer.SignUp("Ann Lee", "login", "pass", "RU", ok, fail));
        Assert.Null(error);
        // The space in "Ann Lee" comes back as an underscore.
        Assert.Equal("Ann_Lee", user.user.name);
        // Starting the engine again over the same directory still has the id, so sign-up stored it
        // with the saved data.
        Engine.Init(_dataDir);
        Assert.Equal(user.user.id, GameServer.userId);

        var (renamed, _) = Call<ServerResponseCreateUser>((ok, fail) => GameServer.Rename("", ok, fail));
        // An empty name makes the server choose Player_ plus three digits while the user id stays
        // the same.
        Assert.Matches("^Player_[0-9]{3}$", renamed.user.name);
        Assert.Equal(user.user.id, renamed.user.id);
    }

    [Fact]
    public void CallsFailWithoutSignUpUnknownUserOrServer()
    {
        var (_, error) = Call<ServerResponseGetSaveFile>((ok, fail) => GameServer.GetSave(ok, fail));
        // Before any sign-up there is no user id, so the call fails with this error.
        Assert.Equal("SignUp required", error);

        GameServer.userId = "999"; // an id the server never gave
        (_, error) = Call<ServerResponseUpdateEnergy>((ok, fail) => GameServer.UpdateEnergy(0, ok, fail));
        Assert.Equal("SignUp required", error);

        WWW.proxy = "http://127.0.0.1:1"; // nothing listens there
        (_, error) = Call<ServerResponseUpdateEnergy>((ok, fail) => GameServer.UpdateEnergy(0, ok, fail));
        // Only an error is required here; its text is not checked.
        Assert.NotNull(error);
    }

    [Fact]
    public void SubmittedScoresAppearInTopListAndPosition()
    {
        // Each sign-up makes the new user the current one, so the submissions that follow count
        // for that user.
        string SignUp(string name) => Call<ServerResponseCreateUser>((ok, fail) => GameServer.SignUp(name, "l", "p", "RU", ok, fail)).Item1.user.id;
        void Submit(int scores) => Assert.NotNull(Call<ServerResponseScores>((ok, fail) => GameServer.SubmitScores(scores, ok, fail)).Item1);

        var ann = SignUp("Ann");
        Submit(10);
        // Ann's two submissions add up to 15.
        Submit(5);
        var bob = SignUp("Bob");
        // This renames the current user, Bob, so he is listed as Rob.
        Call<ServerResponseCreateUser>((ok, fail) => GameServer.Rename("Rob", ok, fail));
        Submit(25);

        var (top, _) = Call<ServerResponseTopScores>((ok, fail) => GameServer.GetTopInLeaderBoard("DAILY", ok, fail));
        // The top list is ordered by score with 1-based positions: Rob at 25 first, Ann at 15
        // second.
        Assert.Equal(new[] { (bob, "Rob", 25, 1), (ann, "Ann", 15, 2) },
            Array.ConvertAll(top.scores, s => (s.id, s.name, s.val, s.position)));

        // Setting userId switches the current user back to Ann for the position query.
        GameServer.userId = ann;
        var (position, _) = Call<ServerResponseLeaderBoardPosition>((ok, fail) => GameServer.GetPositionInLeaderBoard("WEEKLY", ok, fail));
        Assert.Equal((2, 15), (position.position.position, position.position.scores));
    }
}
