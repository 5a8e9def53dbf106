/*
 * Runs a tilt-controlled maze game on a 16 by 16 grid of 25-pixel cells. The constructor builds
 * the tile images, loads three bounce sounds and starts the accelerometer; reset then generates a
 * maze and places the ball. Each accelerometer reading is moved to the UI thread, where it adds to
 * the velocity, moves the ball, clamps it against walls with checkCollision, tests the goal with
 * checkFinish and redraws it. When the goal is reached, the next reading dims the board, shows the
 * question panel and stops the sensor; yes_Click starts a new round and no_Click releases
 * resources and exits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace MazeBall
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// One bitmap per tile kind, shared as the Source of every cell image that shows that kind.
        /// </summary>
        BitmapImage wall;
        BitmapImage path;
        BitmapImage end;

        /// <summary>
        /// Grid size is in cells; elementSize and ballSize are in pixels, so the board is 16 × 25 =
        /// 400 pixels on each side.
        /// </summary>
        int width, height;
        double elementSize, ballSize;

        Image[,] elements;
        /// <summary>
        /// Cell codes: -2 unvisited and -1 queued exist only during generation; afterwards 0 is
        /// path, 1 is wall and 2 is the goal.
        /// </summary>
        int[,] map;


        Image ball;

        SoundEffect [] collisionEffect;
        Random random;
        
        Accelerometer accelerometer;
        /// <summary>
        /// Cleared so that the first reading of a round starts the clock instead of adding the time
        /// since construction.
        /// </summary>
        bool initialized;
        double velocityX, velocityY, velocityFactor;
        double positionX, positionY;
        /// <summary>
        /// Set while the ball rests against a wall on that side, so that a bounce sound plays once
        /// per contact rather than on every reading.
        /// </summary>
        bool leftTouch, rightTouch, topTouch, bottomTouch;

        /// <summary>
        /// timePlay is the time of the previous reading in milliseconds; deltaTimePlay is the
        /// round's accumulated play time.
        /// </summary>
        long timePlay, deltaTimePlay;
        bool playing;

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            wall = new BitmapImage(new Uri("wall.png", UriKind.Relative));
            path = new BitmapImage(new Uri("path.png", UriKind.Relative));
            end = new BitmapImage(new Uri("end.png", UriKind.Relative));

            ball = new Image();
            ball.Source = new BitmapImage(new Uri("ball.png", UriKind.Relative));

            width = 16;
            height = 16;
            elementSize = 25.0;
            ballSize = 15;
            elements = new Image[width, height];
            map = new int[width, height];
            
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    elements[i, j] = new Image();
                    elements[i, j].SetValue(Canvas.LeftProperty, i*elementSize);
                    elements[i, j].SetValue(Canvas.TopProperty, j*elementSize);
                    canvas.Children.Add(elements[i, j]);
                }
            }

            ball.Visibility = Visibility.Collapsed;
            // Added after the cell images, so the ball draws on top of the tiles.
            canvas.Children.Add(ball);

            collisionEffect = new SoundEffect[3];
            for (int i = 0; i < 3; i++)
            {
                using (var stream = TitleContainer.OpenStream("bounce"+i.ToString()+".wav"))
                {
                    collisionEffect[i] = SoundEffect.FromStream(stream);
                }
            }

            // Called once after the effects are loaded, before any of them is played.
            FrameworkDispatcher.Update();

            velocityFactor = 5;
            random = new Random();
            
            // Must follow the creation of random, because the maze generator draws from it.
            reset();

            accelerometer = new Accelerometer();
            accelerometer.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(accelerometer_ReadingChanged);
            accelerometer.Start();

            initialized = false;
            
        }
        private void reset()
        {
            velocityX = 0;
            velocityY = 0;

            maze.Opacity = 1;
            time.Opacity = 1;
            time.Text = "Time elapsed: 0.00";

            initializeMaze();
            setBallPosition();
            ball.Visibility = Visibility.Visible;
        }
        public void accelerometer_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            
            // Readings arrive off the UI thread, so all work is queued to the dispatcher before it
            // touches page elements.
            this.Dispatcher.BeginInvoke(delegate()
            {
                
                if (!initialized)
                {
                    timePlay = DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
                    playing = true;
                    deltaTimePlay = 0;
                    initialized = true;
                }
                
                if (playing)
                {
                    // Adds only the time since the previous reading, so the total counts time
                    // between readings rather than wall-clock time since the start.
                    deltaTimePlay += DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond - timePlay;
                    timePlay = DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
                    time.Text = "Elapsed time: " + ((float)deltaTimePlay / 1000.0).ToString("0.00");

                    // Velocity grows by one fifth of the reading on each reading, not per unit of
                    // time. Canvas Y grows downward, so the Y reading enters with its sign
                    // flipped.
                    velocityX += e.X / velocityFactor;
                    velocityY += -e.Y / velocityFactor;
                    positionX += velocityX;
                    positionY += velocityY;

                    // Collision runs first so that the finish test and the redraw both use the
                    // position after it has been clamped out of any wall.
                    if (checkCollision())
                    {
                        //bounce back sound here
                        
                        collisionEffect[random.Next(3)].Play();
                    }
                    if (checkFinish())
                    {
                        playing = false;
                    }

                    setBallPosition();
                }
                else {
                    // Reached on the first reading after the goal, so the end screen appears one
                    // reading after the ball stops.
                    maze.Opacity = 0.25;
                    time.Opacity = 0.5;
                    question.Visibility = System.Windows.Visibility.Visible;
                    accelerometer.Stop();
                }

            }
            );

        }

        /// <summary>
        /// Grows a random maze from one start cell, in the manner of randomized Prim's algorithm. A
        /// queued cell stays open unless opening it would complete a 2 by 2 block of open cells in
        /// any of its four corners; otherwise it becomes wall. Only open cells queue their
        /// unvisited neighbours, and the loop ends when the queue is empty.
        /// </summary>
        private void initializeMaze()
        {

            int i, j;

            for (i = 0; i < width; i++)
            {
                for (j = 0; j < height; j++)
                {
                    map[i, j] = -2;
                }
            }

            List<int> pending = new List<int>();
            int x, y, value;

            bool first = true;

            do{

                if (first)
                {
                    x = random.Next(width);
                    y = random.Next(height);
                    map[x, y] = 0;
                    first = false;
                }
                else {
                    // Cells are stored as y × width + x; for example, cell (3, 4) is 4 × 16 + 3 =
                    // 67. Each value is queued at most once, because a cell is marked -1 when it
                    // is added.
                    value = pending[random.Next(pending.Count)];
                    pending.Remove(value);
                    x = value % width;
                    y = value / width;

                    if (x > 0 && y > 0 && map[x - 1, y] == 0 && map[x-1, y - 1] == 0 && map[x, y - 1] == 0)
                        map[x, y] = 1;
                    else if (x < width - 1 && y > 0 && map[x, y - 1] == 0 && map[x + 1, y - 1] == 0 && map[x + 1, y] == 0)
                        map[x, y] = 1;
                    else if (x < width - 1 && y < height - 1 && map[x + 1, y] == 0 && map[x + 1, y + 1] == 0 && map[x, y + 1] == 0)
                        map[x, y] = 1;
                    else if (x > 0 && y < height - 1 && map[x - 1, y] == 0 && map[x - 1, y + 1] == 0 && map[x, y + 1] == 0)
                        map[x, y] = 1;
                    else
                        map[x, y] = 0;
                }

                if (map[x, y] == 0)
                {
                    if (x > 0 && map[x - 1, y] == -2)
                    {
                        map[x - 1, y] = -1;
                        pending.Add(y * width + (x - 1));
                    }
                    if (x < width - 1 && map[x + 1, y] == -2)
                    {
                        map[x + 1, y] = -1;
                        pending.Add(y * width + (x + 1));
                    }
                    if (y > 0 && map[x, y - 1] == -2)
                    {
                        map[x, y - 1] = -1;
                        pending.Add((y - 1) * width + x);
                    }
                    if (y < height - 1 && map[x, y + 1] == -2)
                    {
                        map[x, y + 1] = -1;
                        pending.Add((y + 1) * width + x);
                    }   
                }

            }while (pending.Count != 0);

            // The emptied list is reused to collect every open cell. Anything still not 0 becomes
            // wall, so no -1 or -2 value survives.
            for (int k = 0; k < width; k++)
            {
                for (int l = 0; l < height; l++)
                {
                    if (map[k, l] == 0)
                    {
                        elements[k, l].Source = path;
                        pending.Add(l * width + k);
                    }
                    else
                    {
                        map[k,l] = 1;
                        elements[k, l].Source = wall;
                    }
                }
            }


            // The goal is removed from the list before the start is drawn, so the ball never
            // begins on the goal.
            value = pending[random.Next(pending.Count)];
            pending.Remove(value);
            x = value % width;
            y = value / width;
            map[x, y] = 2;
            elements[x, y].Source = end;

            value = pending[random.Next(pending.Count)];
            pending.Clear();
            x = value % width;
            y = value / width;
            // Centres the ball in its cell: (25 − 15) / 2 = 5, so cell (3, 4) gives (80, 105).
            positionX = x * elementSize + (elementSize - ballSize)/2.0;
            positionY = y * elementSize + (elementSize - ballSize)/2.0;

        }

        /// <summary>
        /// Finds the cells under the ball's left, right and centre columns and its top, bottom and
        /// centre rows. For each direction of motion, it tests the leading edge at the centre line
        /// against walls and the grid border. On a hit, it zeroes that velocity and snaps the ball
        /// flush against the cell boundary. It returns true only on a new contact.
        /// </summary>
        private bool checkCollision() {
            
            int xStart, xEnd, xCenter;
            int yStart, yEnd, yCenter;

            xStart = (int)Math.Floor(positionX / elementSize);
            xEnd = (int)((positionX + ballSize) / elementSize);
            xCenter = (int)((positionX + ballSize / 2) / elementSize);
            yStart = (int)Math.Floor(positionY / elementSize);
            yEnd = (int)((positionY + ballSize) / elementSize);
            yCenter = (int)((positionY + ballSize / 2) / elementSize);

            bool collision = false;
            //checking horizontal collision
            bool horizontal = false;
            bool vertical = false;
            if (velocityX > 0)
            {
                if (xEnd > width - 1 || yCenter < 0 || yCenter > height - 1 || map[xEnd, yCenter] == 1)
                {
                    if (!rightTouch) {
                        collision = true;
                        rightTouch = true;
                    }
                    horizontal = true;                    
                    velocityX = 0;
                    // Example: positionX 97 puts the right edge at 112, in cell 4. If that cell is
                    // wall, the ball snaps to 4 × 25 − 15 = 85, so its edge lies at 100.
                    positionX = xEnd * elementSize - ballSize;
                }
            }
            
            if (velocityX < 0)
            {
                if (xStart < 0 || yCenter < 0 || yCenter > height - 1 || map[xStart, yCenter] == 1)
                {
                    if (!leftTouch)
                    {
                        collision = true;
                        leftTouch = true;
                    }
                    horizontal = true;
                    velocityX = 0;
                    positionX = (xStart + 1) * elementSize;
                }
            }

            if (velocityY > 0)
            {
                if (yEnd > height - 1 || xCenter < 0 || xCenter > width - 1 || map[xCenter, yEnd] == 1)
                {
                    if (!bottomTouch)
                    {
                        collision = true;
                        bottomTouch = true;
                    }
                    vertical = true;
                    velocityY = 0;
                    positionY = yEnd * elementSize - ballSize;
                }
            }

            if (velocityY < 0)
            {
                if (yStart < 0 || xCenter < 0 || xCenter > width - 1 || map[xCenter, yStart] == 1)
                {
                    if (!topTouch)
                    {
                        collision = true;
                        topTouch = true;
                    }
                    vertical = true;
                    velocityY = 0;
                    positionY = (yStart + 1) * elementSize;
                }
            }

            // Touch flags clear only on a reading with no contact on that axis, which lets a later
            // hit sound again.
            if (!horizontal)
            {
                rightTouch = false;
                leftTouch = false;
            }

            if (!vertical)
            {
                bottomTouch = false;
                topTouch = false;
            }

            return collision;

        }

        private bool checkFinish() {
            // Uses the cell under the ball's centre. Reaching the goal stops the ball and centres
            // it in the goal cell.
            int x = (int)((positionX + ballSize / 2) / elementSize);
            int y = (int)((positionY + ballSize / 2) / elementSize);
            bool finished = false;
            if (x >= 0 && x<width && y >= 0 && y<height && map[x, y] == 2) {
                finished = true;
                velocityX = 0;
                velocityY = 0;
                positionX = x * elementSize + (elementSize - ballSize) / 2.0;
                positionY = y * elementSize + (elementSize - ballSize) / 2.0;
            }
            return finished;
        }

        private void setBallPosition() {
            ball.SetValue(Canvas.LeftProperty, positionX);
            ball.SetValue(Canvas.TopProperty, positionY);
        }

        /// <summary>
        /// Stops and disposes the sensor and sounds before the default back handling runs.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            accelerometer.Stop();
            accelerometer.Dispose();
            for (int i = 0; i < 3; i++)
            {
                collisionEffect[i].Dispose();
            }

            base.OnBackKeyPress(e);
        }

        private void yes_Click(object sender, RoutedEventArgs e)
        {
            question.Visibility = System.Windows.Visibility.Collapsed;
            reset();
            // Restarts readings after reset has placed the ball; the first reading then restarts
            // the clock. The flag clears here, not at the round's end, so readings queued before
            // the sensor stopped can't restart the ended round.
            initialized = false;
            accelerometer.Start();
        }

        private void no_Click(object sender, RoutedEventArgs e)
        {
            accelerometer.Stop();
            accelerometer.Dispose();
            for (int i = 0; i < 3; i++)
            {
                collisionEffect[i].Dispose();
            }
            // Leaves the app through XNA Game.Exit after releasing the same resources as the back
            // key.
            new Microsoft.Xna.Framework.Game().Exit();
        }
    }
}
