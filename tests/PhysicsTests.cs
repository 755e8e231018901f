/*
 * Checks the tracker end to end through the scripted program, and directly through BallTracker and
 * BallModel, against worked numbers. Parallel runs are turned off because the first test changes
 * the process-wide current directory.
 */
using System;
using System.IO;
using System.Linq;
using FoosballPhysics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PhysicsTests
{
    [Fact]
    public void ScriptedProgramReportsTheTrackOnceItHasEnoughSightings()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllLines(Path.Combine(dir, "script.txt"), new[] {
            "ball 500 1300", "ball 560 1310", "ball 620 1320", "nothing", "ball 680 1330", "ball 740 1340" });
        string previous = Environment.CurrentDirectory;
        // The scripted program reads script.txt and writes output.txt by relative path. The
        // directory is therefore switched for the call and restored even if it throws.
        Environment.CurrentDirectory = dir;
        try { typeof(BallTracker).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); }
        finally { Environment.CurrentDirectory = previous; }

        string[] reports = File.ReadAllLines(Path.Combine(dir, "output.txt"))
            .Where(l => l.StartsWith("null Ball.") || l.StartsWith("Ball Position")).ToArray();
        // There is one report per script line, the line without a ball included, and only the
        // sixth has a track to report.
        Assert.Equal(6, reports.Length);
        Assert.All(reports.Take(5), r => Assert.Equal("null Ball.", r));
        Assert.StartsWith("Ball Position (X: 740.00, Y: 1340.00", reports[5]);
    }

    [Fact]
    public void FarSightingStartsANewTrackAndTheMostConfidentTrackWins()
    {
        BallTracker tracker = new BallTracker(false);
        for (int i = 0; i < 5; i++)
            tracker.AddNewPosition(1000 + i, 1000);
        tracker.AddNewPosition(4000, 2500);
        Assert.StartsWith("Ball Tracker: 2 Watchers", tracker.ToString());
        Assert.Equal(1004, tracker.LikelyBallPosition().X);

        for (int i = 0; i < 5; i++)
            tracker.AddNewPosition(4000, 2499 - i);
        Assert.StartsWith("Ball Tracker: 2 Watchers", tracker.ToString());
        // After five more sightings one unit apart join the second track, it supplies the position
        // instead of the first.
        Assert.Equal(2495, tracker.LikelyBallPosition().Y);
    }

    [Fact]
    public void StepReflectsTheBallOffTheFieldEdges()
    {
        BallModel model = new BallModel(new BallState(4600, 100, 1000, -1000, 0));
        model.step(200);
        BallState state = model.getState();
        // The expected values match moving 200 along each axis and mirroring at X = 4700 and Y =
        // 0, with each velocity component reversed and cut to 970.
        Assert.Equal(4600, state.X, 6);
        Assert.Equal(100, state.Y, 6);
        Assert.Equal(-970, state.vX, 6);
        Assert.Equal(970, state.vY, 6);
    }

    [Fact]
    public void UpdatePositionTakesVelocityFromItsOwnBaselineAndClampsIt()
    {
        BallModel model = new BallModel(new BallState(0, 0, 0, 0, 1000));
        // This model is built and discarded so that the check shows velocity comes from the first
        // model's own earlier state.
        new BallModel(new BallState(4000, 2000, 0, 0, 1100));
        model.updatePosition(new BallState(60, 1000, 0, 0, 1200), null);
        BallState state = model.getState();
        // Over the 200-unit time gap, a 60-unit move gives 300. The 1000-unit move would give 5000
        // at that rate and is expected clamped to 1200.
        Assert.Equal(300, state.vX, 6);
        Assert.Equal(1200, state.vY, 6);
        Assert.Equal(60, state.X);
        Assert.Equal(1200, state.time);
    }
}
