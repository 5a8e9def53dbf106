using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MazeBall;
using Microsoft.Phone.Controls;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MazeBall.Tests
{
    /// <summary>
    /// Each test starts the app as the stand-in phone does and plays the phone's own actions to it.
    /// </summary>
    public class MazeBallTests
    {
        /// <summary>
        /// Never cleared, so it keeps the output of every start within a test; play and screen only
        /// ever read its end.
        /// </summary>
        StringWriter output = new StringWriter();
        StandInPhone phone;

        public MazeBallTests()
        {
            start();
        }

        void start()
        {
            // Calling this again mid-test starts a fresh app on a new phone, and the last screen
            // in output becomes that app's first.
            phone = new StandInPhone(output);
            phone.Start(() => new App());
        }

        /// <summary>
        /// Plays a line and returns what the phone printed for it.
        /// </summary>
        string play(string line)
        {
            // The length before acting marks where this action's text begins: with 500 characters
            // already written and 40 printed now, only those last 40 are returned.
            int printed = output.ToString().Length;
            phone.Act(line);
            return output.ToString().Substring(printed);
        }

        string[] screen()
        {
            // print ends every screen with an empty line, so splitting on a doubled newline
            // separates the screens, and RemoveEmptyEntries drops the empty piece after the final
            // one.
            string[] screens = output.ToString().Split(Environment.NewLine + Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            return screens.Last().Split(Environment.NewLine);
        }

        /// <summary>
        /// The maze's rows as printed: w wall, p path, e goal, b the ball over a path tile.
        /// </summary>
        string[] maze()
        {
            // This skips the two title lines that StartOpensOnTheMazeWithTheBallOnAPath asserts,
            // leaving one printed row per maze row.
            return screen().Skip(2).Take(16).ToArray();
        }

        FrameworkElement named(string name)
        {
            // RootVisual is the frame and its Content is the page, whose FindName looks up the
            // x:Names registered while its XAML loaded.
            var page = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
            return (FrameworkElement)page.FindName(name);
        }

        double[] ball()
        {
            // This relies on the ball being the canvas's last Image, which printCanvas draws over
            // the tile beneath it.
            var image = ((Canvas)named("canvas")).Children.Last();
            return new[] { (double)image.GetValue(Canvas.LeftProperty), (double)image.GetValue(Canvas.TopProperty) };
        }

        /// <summary>
        /// Rolls the ball one cell at a time along the shortest path to the cell: a reading of 125 g
        /// moves it one 25-pixel cell and the opposite one stops it. Returns false if the cell can't
        /// be reached without passing the goal.
        /// </summary>
        bool walkTo(int column, int row)
        {
            string[] cells = maze();
            var position = ball();
            // Integer division of the ball's top-left pixel gives its cell: a left of 130 is
            // column 5.
            var from = (column: (int)(position[0] / 25), row: (int)(position[1] / 25));
            // Maps each reached cell to the cell it was reached from; the start maps to itself so
            // that it counts as visited.
            var previous = new Dictionary<(int column, int row), (int column, int row)> { [from] = from };
            var queue = new Queue<(int column, int row)>(new[] { from });
            while (queue.Count > 0 && !previous.ContainsKey((column, row)))
            {
                var cell = queue.Dequeue();
                // The goal may be reached but is never expanded, so no route passes through it.
                if (cells[cell.row][cell.column] == 'e')
                {
                    continue;
                }
                foreach (var next in new[] { (cell.column + 1, cell.row), (cell.column - 1, cell.row), (cell.column, cell.row + 1), (cell.column, cell.row - 1) })
                {
                    if (next.Item1 >= 0 && next.Item1 < 16 && next.Item2 >= 0 && next.Item2 < 16 && cells[next.Item2][next.Item1] != 'w' && !previous.ContainsKey(next))
                    {
                        previous[next] = cell;
                        queue.Enqueue(next);
                    }
                }
            }
            if (!previous.ContainsKey((column, row)))
            {
                return false;
            }
            // Following previous back from the target and pushing each cell makes the stack yield
            // the steps in walking order; when the target is the start, there are no steps.
            var steps = new Stack<(int column, int row)>();
            for (var cell = (column, row); cell != from; cell = previous[cell])
            {
                steps.Push(cell);
            }
            var at = from;
            foreach (var cell in steps)
            {
                // Rows grow downward but a positive y reading lowers Top, so y is negated: one
                // step right plays "125 0", then "-125 0".
                int x = 125 * (cell.column - at.column), y = -125 * (cell.row - at.row);
                play(x + " " + y);
                // The goal stops the ball itself.
                if (cells[cell.row][cell.column] != 'e')
                {
                    play(-x + " " + -y);
                }
                at = cell;
            }
            return true;
        }

        /// <summary>
        /// Returns the goal cell as y * 16 + x.
        /// </summary>
        int walkToGoal()
        {
            // The index counts across the 256 concatenated cells: 37 is column 5, row 2.
            int goal = string.Concat(maze()).IndexOf('e');
            Assert.True(walkTo(goal % 16, goal / 16));
            // The first reading ends the round and stops the sensor; the second was queued before.
            play("0 0 2");
            return goal;
        }

        [Fact]
        public void StartOpensOnTheMazeWithTheBallOnAPath()
        {
            string[] lines = screen();
            Assert.Equal(new[] { "MAZE BALL", "maze" }, lines.Take(2));
            string cells = string.Concat(maze());
            Assert.Equal(256, cells.Length);
            Assert.Matches("^[wp]*e[wp]*$", cells.Replace("b", ""));
            Assert.Single(cells, 'b');
            Assert.Equal("Time elapsed: 0.00", lines[18]);
            // There are 2 title lines, 16 maze rows and the clock line.
            Assert.Equal(19, lines.Length);
        }

        [Fact]
        public void EachStartBuildsANewMazeOfOneCellCorridorsAllJoined()
        {
            var mazes = new List<string>();
            for (int round = 0; round < 3; round++)
            {
                start();
                string[] cells = maze();
                // Goal and ball cells count as open along with path cells.
                Func<int, int, bool> open = (column, row) => column >= 0 && column < 16 && row >= 0 && row < 16 && cells[row][column] != 'w';
                for (int row = 0; row < 15; row++)
                {
                    for (int column = 0; column < 15; column++)
                    {
                        // No 2x2 block is fully open, so every corridor is one cell wide.
                        Assert.False(open(column, row) && open(column + 1, row) && open(column, row + 1) && open(column + 1, row + 1));
                    }
                }
                int first = string.Concat(cells).IndexOf('p');
                var joined = new HashSet<int> { first };
                var pending = new Stack<int>(joined);
                while (pending.Count > 0)
                {
                    int cell = pending.Pop();
                    foreach (int next in new[] { cell + 1, cell - 1, cell + 16, cell - 16 })
                    {
                        // This rejects indexes that wrap across a row: cells 15 and 16 differ by
                        // one, but their distance is 15 + 1 = 16.
                        bool neighbour = Math.Abs(next % 16 - cell % 16) + Math.Abs(next / 16 - cell / 16) == 1;
                        if (next >= 0 && next < 256 && neighbour && open(next % 16, next / 16) && joined.Add(next))
                        {
                            pending.Push(next);
                        }
                    }
                }
                // The flood fill from the first path cell must reach every cell that is not a
                // wall.
                Assert.Equal(256 - string.Concat(cells).Count(c => c == 'w'), joined.Count);
                mazes.Add(string.Concat(cells));
            }
            Assert.Equal(3, mazes.Distinct().Count());
        }

        [Fact]
        public void ReadingsRollTheBallTheWayThePhoneLeansAndStartTheClock()
        {
            var before = ball();
            play("1 1");
            // A single 1 g reading moves the ball 0.2 pixels, compared to 6 decimal places.
            Assert.Equal(before[0] + 0.2, ball()[0], 6);
            Assert.Equal(before[1] - 0.2, ball()[1], 6);
            Assert.StartsWith("Elapsed time: ", screen()[18]);
        }

        [Fact]
        public void TheBallStopsFlushAgainstAWallWithOneSoundAContact()
        {
            string[] cells = maze();
            var start = ball();
            int column = (int)(start[0] / 25), row = (int)(start[1] / 25);
            int right = column, left = column;
            while (right < 16 && cells[row][right] != 'w' && cells[row][right] != 'e')
            {
                right++;
            }
            while (left >= 0 && cells[row][left] != 'w' && cells[row][left] != 'e')
            {
                left--;
            }
            // The test leans toward a wall or edge and never toward the goal, which would end the
            // round.
            bool towardsRight = right == 16 || cells[row][right] == 'w';
            string lean = towardsRight ? "1 0" : "-1 0";
            // The ball's flush Left is 15 pixels short of a wall on the right (a wall at column 7
            // gives 160), or the wall's right side on the left (a wall at column 2 gives 75).
            double flush = towardsRight ? right * 25 - 15 : (left + 1) * 25;

            Assert.Single(play(lean + " 150").Split('\n'), line => line.StartsWith("sound "));
            Assert.Equal(flush, ball()[0]);
            // While already flush, more leaning plays no second sound.
            Assert.DoesNotContain("sound", play(lean + " 5"));
            // A reading of 25 g the other way moves the ball off the wall, so the next three
            // readings strike it again and sound once.
            play(towardsRight ? "-25 0" : "25 0");
            Assert.NotEqual(flush, ball()[0]);
            Assert.Single(play((towardsRight ? "25 0" : "-25 0") + " 3").Split('\n'), line => line.StartsWith("sound "));
            Assert.Equal(flush, ball()[0]);
        }

        [Fact]
        public void TheEdgeStopsTheBallAsAWallDoes()
        {
            int edge;
            // A ball shut in behind the goal can reach no edge: that round is started again.
            while ((edge = Enumerable.Range(0, 16).FirstOrDefault(row => "pb".Contains(maze()[row][0]) && walkTo(0, row), -1)) < 0)
            {
                start();
            }
            Assert.Single(play("-1 0 150").Split('\n'), line => line.StartsWith("sound "));
            // At the left edge the ball sits at Left 0, 5 pixels down into its row.
            Assert.Equal(new[] { 0.0, edge * 25 + 5.0 }, ball());
        }

        [Fact]
        public void ReachingTheGoalEndsTheRoundAndAsksToPlayAgain()
        {
            int goal = walkToGoal();
            // The ball is expected 5 pixels into the goal cell: goal 37 gives (130, 55).
            var centred = new[] { goal % 16 * 25 + 5.0, goal / 16 * 25 + 5.0 };
            Assert.Equal(centred, ball());
            Assert.Equal(0.25, named("maze").Opacity);
            Assert.Equal(new[] { "Play again?", "[Yes]", "[No]" }, screen().Skip(19));
            Assert.All(phone.Sensors, sensor => Assert.False(sensor.Started));
            // With the sensors stopped, a further reading leaves the ball where it is.
            play("125 0");
            Assert.Equal(centred, ball());
        }

        [Fact]
        public void PlayAgainBuildsANewMazeAndRollsAgain()
        {
            walkToGoal();
            string[] old = maze();
            play("tap yes");
            Assert.NotEqual(old, maze());
            Assert.Equal(1, named("maze").Opacity);
            // The clock line is now the last one, with no question lines after it.
            Assert.Equal("Time elapsed: 0.00", screen().Last());
            var before = ball();
            play("1 0");
            Assert.Equal(before[0] + 0.2, ball()[0], 6);
        }

        [Fact]
        public void QuitReleasesTheSensorAndSoundsAndCloses()
        {
            walkToGoal();
            // Closing prints "closed" and sets exit code 0, and the assertions require every
            // sensor and sound to be released by then.
            Assert.EndsWith("closed" + Environment.NewLine, play("tap no"));
            Assert.Equal(0, phone.ExitCode);
            Assert.All(phone.Sensors, sensor => Assert.True(sensor.Disposed));
            Assert.All(phone.Sounds, sound => Assert.True(sound.Disposed));
        }

        [Fact]
        public void BackKeyReleasesTheSensorAndSoundsAndLeaves()
        {
            play("1 0");
            // run returns after "closed" without printing a screen, so that is the whole output.
            Assert.Equal("closed" + Environment.NewLine, play("back"));
            Assert.Equal(0, phone.ExitCode);
            Assert.All(phone.Sensors, sensor => Assert.True(sensor.Disposed));
            Assert.All(phone.Sounds, sound => Assert.True(sound.Disposed));
        }
    }
}
