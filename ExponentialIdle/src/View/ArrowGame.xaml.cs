/*
 * Runs a tile-rotation puzzle in a popup: each tile holds a value from 0 to _maxRotations - 1, and
 * tapping a tile advances it and its neighbours, on either a square or a hexagonal board. The
 * puzzle is solved when every tile is back to zero. The constructor decodes the board shape,
 * builds the int grid and one Frame/Label/Image per cell, then shuffles. Taps go through
 * OnTileTapped, which updates _grid, animates, repaints and checks for a win. A win records the
 * best time, submits scores and grants the star reward once on restart or close. A Timer refreshes
 * the time labels every 50 ms, and shared game state is read or written through
 * TimeUpdater.SynchronizeWithGameThread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CSharpMath;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrowGame : PopupContentView
    {
        App _app;
        /// <summary>
        /// Key for best times and score submission; it is also decoded into the board shape.
        /// </summary>
        int _encodedSize;
        /// <summary>
        /// Modulus for every tile value; the starting 4 is overwritten by DecodeArrowSize in the
        /// constructor.
        /// </summary>
        int _maxRotations = 4;
        int _size;
        /// <summary>
        /// Horizontal spacing of hex columns relative to tile size (sqrt(3)/2, about 0.866); 1.0
        /// for square boards, so square formulas reduce to plain tile multiples.
        /// </summary>
        double _widthFactor = 1.0;
        Func<int> _getReward;
        /// <summary>
        /// Reward for the current round, refreshed from _getReward at construction and at each
        /// Restart, so a new round can pay a different amount.
        /// </summary>
        int _starReward;

        /// <summary>
        /// Indexed [row, col]; the board is solved when every entry is 0.
        /// </summary>
        int[,] _grid;
        /// <summary>
        /// Created stopped at the end of the constructor; disposed in OnDisappearing, after which
        /// Change throws and the start/stop helpers swallow the exception.
        /// </summary>
        Timer _timer;
        /// <summary>
        /// Starts on the first valid tap of a round, stops on a win, and is replaced by Restart.
        /// </summary>
        Stopwatch _time = new Stopwatch();
        long _moveCount = 0;
        /// <summary>
        /// Blocks further taps after a win and marks that the star reward is still owed.
        /// </summary>
        bool _isCompleted = false;

        Options.ArrowGameColorModes _colorMode;
        Options.ArrowGameDisplayModes _displayMode;
        Options.PuzzleAnimationModes _animationMode;
        Options.PuzzleRestartModes _restartMode;

        /// <summary>
        /// Counts the resize passes handled in OnSizeAllocated; only the first two non-empty
        /// allocations change the grid's size requests.
        /// </summary>
        int _sizeAllocationPass;
        bool _isHexagonal;
        /// <summary>
        /// Side length of one tile, set by UpdateNumberSizes and used for layout and for mapping
        /// taps back to cells.
        /// </summary>
        double _tileSize;
        /// <summary>
        /// These three arrays run parallel to _grid: each frame shows either its label or its
        /// arrow, depending on the display mode.
        /// </summary>
        Label[,] _gridNumbers;
        Frame[,] _gridFrames;
        Image[,] _gridArrows;
        /// <summary>
        /// Views with a tap animation in flight; CancelAnimations waits for these lists to empty,
        /// so OnTileTapped must clear them when it ends.
        /// </summary>
        List<Frame> _animatedFrames = new List<Frame>();
        List<Image> _animatedArrows = new List<Image>();

        /// <summary>
        /// Order matters: options must be loaded before UpdateNumbers reads the color and display
        /// modes, and the grid must exist before the UI is built and shuffled.
        /// </summary>
        public ArrowGame(App app, int encodedSize, Func<int> getReward)
        {
            // Fills _isHexagonal, _maxRotations and _size from the encoded value.
            Minigames.DecodeArrowSize(encodedSize, out _isHexagonal, out _maxRotations, out _size);
            _app = app;
            _encodedSize = encodedSize;
            _getReward = getReward;
            _starReward = _getReward();
            _widthFactor = _isHexagonal ? Math.Sqrt(3) / 2.0 : 1.0;

            InitializeComponent();
            UpdateOptions();
            // Allocates an all-zero _size by _size grid; CreateGridUI then paints from it.
            GenerateGrid();
            CreateGridUI();
            // With _isCompleted still false, Restart's ApplyReward grants nothing here; it just
            // shuffles and resets the round state.
            Restart();

            Title = Localization.Get("MinigameArrowGameTitle");
            GameGrid.IsClippedToBounds = true;
            CloseWhenBackgroundIsClicked = false;
            DisableOnBackButtonPressed = true;

            // Update fonts on width change
            GameGrid.PropertyChanged += OnGameGridPropertyChanged;

            // Create a timer for a UI updater
            _timer = new Timer(s => { UpdateTime(); }, null, Timeout.Infinite, Timeout.Infinite);
            // Starts the label updates immediately; the timer fires at once and then every 50 ms.
            StartTimerUI();
        }

        /// <summary>
        /// On the first pass the grid's height is raised to width / _widthFactor. On the second
        /// pass the grid is fitted and centred in the space actually given. Example: a hex board
        /// with width 400 and height 300 gives size = min(400, 300 * 0.866) ≈ 259.8, so the grid
        /// requests about 259.8 by 300.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
            {
                if (_sizeAllocationPass == 0)
                {
                    _sizeAllocationPass++;
                    GameGrid.HeightRequest = GameGrid.Width / _widthFactor; // Make one size not higher than the other one
                }
                else if (_sizeAllocationPass <= 1)
                {
                    _sizeAllocationPass++;
                    // Limits the grid's width so that its derived height, width / _widthFactor,
                    // does not exceed the available height.
                    double size = Math.Min(width, height * _widthFactor);
                    GameGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    GameGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
                    GameGrid.WidthRequest = size;
                    GameGrid.HeightRequest = size / _widthFactor;
                }
            }
        }

        private void OnGameGridPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The width and height of GameGrid drive both the tile size and the tile offsets.
            if (e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                // Must run before UpdateNumberPositions, which lays tiles out from the _tileSize
                // computed here.
                UpdateNumberSizes();
                UpdateNumberPositions();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            StartTimerUI();
        }

        public override void OnSleep()
        {
            base.OnSleep();
            StopTimerUI();
        }

        /// <summary>
        /// Disposing the timer first stops further UpdateTime calls; a solved but unclaimed round
        /// is still paid here.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _timer.Dispose();
            ApplyReward();
        }

        /// <summary>
        /// Adds the round's stars on the game thread only if the current round was won. Restart
        /// resets _isCompleted right after calling this, so each win pays at most once.
        /// </summary>
        private void ApplyReward()
        {
            if (_isCompleted)
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    _app.Stars.MinigameAmount += BigNumber.From(_starReward);
                });
            }
        }

        private void StartTimerUI()
        {
            try
            {
                _timer.Change(0, 50);
            }
            catch (ObjectDisposedException) { }
        }

        private void StopTimerUI()
        {
            try
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// ApplyReward runs before _isCompleted is cleared, so a won round is paid before the new
        /// one starts. The stopwatch and move count restart from zero, and the buttons return to
        /// their unsolved state.
        /// </summary>
        private void Restart()
        {
            ApplyReward();
            ReinitializeGrid();
            ShuffleGrid();
            UpdateNumbers();

            _time = new Stopwatch();
            _moveCount = 0;

            _isCompleted = false;
            _starReward = _getReward();
            ClaimButton.IsVisible = false;
            GiveUpButton.IsVisible = true;
            GameGrid.Opacity = 1.0;
        }

        private void GenerateGrid()
        {
            _grid = new int[_size, _size];
            ReinitializeGrid();
        }

        private void ReinitializeGrid()
        {
            for (int i = 0; i < _size; i++)
            {
                for (int j = 0; j < _size; j++)
                {
                    _grid[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// Applies 50·size² random taps plus 0 or 1 more, so the parity of the tap count varies. It
        /// reshuffles whenever the result can be solved in two taps or fewer. In hex mode, random
        /// cells outside the hexagon leave the grid unchanged.
        /// </summary>
        private void ShuffleGrid()
        {
            do
            {
                Random random = new Random();
                int n = 50 * _size * _size + random.Next(0, 2);
                for (int i = 0; i < n; i++)
                {
                    int rowIndex = random.Next(0, _size);
                    int colIndex = random.Next(0, _size);
                    SwapTile(rowIndex, colIndex);
                }
            } while (IsConfigurationForbidden());
        }

        /// <summary>
        /// Checks whether some sequence of exactly 0, 1 or 2 taps returns the board to all zeros.
        /// </summary>
        private bool IsConfigurationForbidden()
        {
            for (int i = 0; i <= 2; i++)
            {
                if (IsConfigurationForbidden(_grid, i))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches depth-first over every cell for a sequence of exactly depth taps that ends on
        /// an all-zero grid. Each depth-2 check tries size⁴ tap pairs; for size 5 that is 625 grid
        /// clones.
        /// </summary>
        private bool IsConfigurationForbidden(int[,] grid, int depth)
        {
            if (depth == 0)
            {
                for (int i = 0; i < _size; i++)
                {
                    for (int j = 0; j < _size; j++)
                    {
                        if (grid[i, j] != 0)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            for (int i = 0; i < _size; i++)
            {
                for (int j = 0; j < _size; j++)
                {
                    // Each branch works on its own copy, so the caller's grid is never changed by
                    // the search.
                    int[,] newGrid = (int[,])grid.Clone();
                    SwapTile(newGrid, i, j);
                    if (IsConfigurationForbidden(newGrid, depth - 1))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void SwapTile(int row, int col)
        {
            SwapTile(_grid, row, col);
        }

        /// <summary>
        /// A tap adds one, modulo _maxRotations, to the tapped cell and its neighbours. In hex mode
        /// that is the cell plus up to six axial neighbours. In square mode it is the surrounding 3
        /// by 3 block, clipped at the edges.
        /// </summary>
        private void SwapTile(int[,] grid, int row, int col)
        {
            if (_isHexagonal)
            {
                // A tap on a cell outside the hexagon changes nothing.
                if (!CheckHexagonBounds(row, col)) return;
                if (CheckHexagonBounds(row - 1, col)) DoSwap(grid, row - 1, col);
                if (CheckHexagonBounds(row - 1, col + 1)) DoSwap(grid, row - 1, col + 1);
                if (CheckHexagonBounds(row, col - 1)) DoSwap(grid, row, col - 1);
                if (CheckHexagonBounds(row, col)) DoSwap(grid, row, col);
                if (CheckHexagonBounds(row, col + 1)) DoSwap(grid, row, col + 1);
                if (CheckHexagonBounds(row + 1, col - 1)) DoSwap(grid, row + 1, col - 1);
                if (CheckHexagonBounds(row + 1, col)) DoSwap(grid, row + 1, col);
            }
            else
            {
                // Example: on a 4 by 4 board, tapping (0, 3) clips to rows 0 to 1 and columns 2 to
                // 3, so only 4 cells change.
                int minI = Math.Max(0, row - 1);
                int maxI = Math.Min(_size - 1, row + 1);
                int minJ = Math.Max(0, col - 1);
                int maxJ = Math.Min(_size - 1, col + 1);

                for (int i = minI; i <= maxI; i++)
                {
                    for (int j = minJ; j <= maxJ; j++)
                    {
                        DoSwap(grid, i, j);
                    }
                }
            }
        }

        private void DoSwap(int[,] grid, int row, int col)
        {
            // Example with _maxRotations 4: a value of 3 wraps to 0.
            grid[row, col] = (grid[row, col] + 1) % _maxRotations;
        }

        /// <summary>
        /// Treats (y, x) as axial coordinates and also requires the third coordinate t to lie
        /// within range, which cuts the square array down to a hexagon. Example, size 5: (0, 2)
        /// gives t = 0 and is inside, while (0, 0) gives t = -2 and (4, 4) gives t = 6, both
        /// outside.
        /// </summary>
        private bool CheckHexagonBounds(int y, int x)
        {
            int t = x + y - (_size - 1) / 2;
            return x >= 0 && x < _size && y >= 0 && y < _size
                && t >= 0 && t < _size;
        }

        /// <summary>
        /// Builds one frame per cell, including hex cells that are later hidden. Each frame gets a
        /// touch effect that maps the touch point back to grid indices itself, rather than relying
        /// on which frame was touched.
        /// </summary>
        private void CreateGridUI()
        {
            _gridNumbers = new Label[_size, _size];
            _gridFrames = new Frame[_size, _size];
            _gridArrows = new Image[_size, _size];

            for (int i = 0; i < _size; i++)
            {
                for (int j = 0; j < _size; j++)
                {
                    // Font size shrinks as the board grows: 28 up to size 3, 22 up to size 5,
                    // otherwise 18.
                    Label label = new Label
                    {
                        Style = (Style)Resources["GridElementText"],
                        FontSize = (short)(_size <= 3 ? Application.Current.Resources["FontSize28"] :
                            _size <= 5 ? Application.Current.Resources["FontSize22"] :
                            Application.Current.Resources["FontSize18"])
                    };
                    Image arrow = new Image
                    {
                        Style = (Style)Resources[_isHexagonal ? "GridElementImage120" : "GridElementImage90"]
                    };
                    Frame frame = new Frame
                    {
                        Style = (Style)Resources["GridElementFrame"],
                        Content = arrow
                    };
                    TouchEffect touchEffect = new TouchEffect()
                    {
                        Capture = true
                    };
                    touchEffect.TouchAction += async (s, e) =>
                    {
                        VisualElement element = GameGrid;
                        double parentOffsetX = 0;
                        double parentOffsetY = 0;
                        // Sums the X/Y of GameGrid and each VisualElement ancestor, so the
                        // absolute touch position can be turned into GameGrid-local coordinates.
                        while (element != null)
                        {
                            parentOffsetX += element.X;
                            parentOffsetY += element.Y;
                            element = element.Parent as VisualElement;
                        }
                        double tapAbsoluteX = e.AbsoluteLocation.X - parentOffsetX;
                        double tapAbsoluteY = e.AbsoluteLocation.Y - parentOffsetY;
                        if (e.Type == TouchActionType.Pressed)
                        {
                            int row = 0;
                            int col = 0;
                            // The out arguments are bound in swapped order. Here the local offsetX
                            // is the horizontal margin only in hex mode; in square mode the local
                            // offsetX is the vertical margin. The formulas below depend on this.
                            GetGameGridOffset(out double offsetY, out double offsetX);
                            if (_isHexagonal)
                            {
                                // Inverts UpdateNumberPositions: hex rows are laid out as vertical
                                // columns, so the horizontal position gives the row. Adding back
                                // the half-tile shift for that row recovers the column.
                                row = (int)((tapAbsoluteX - offsetX) / _tileSize / _widthFactor);
                                col = (int)((tapAbsoluteY - offsetY) / _tileSize + ((_size - 1) / 2 - row) * 0.5);
                            }
                            else
                            {
                                // With the swapped offsets, row comes from the vertical position
                                // and col from the horizontal position.
                                row = (int)((tapAbsoluteY - offsetX) / _tileSize);
                                col = (int)((tapAbsoluteX - offsetY) / _tileSize);
                            }
                            await OnTileTapped(row, col);
                        }
                    };
                    frame.Effects.Add(touchEffect);
                    // Every frame sits in the same grid cell and is placed by its TranslationX/Y
                    // in UpdateNumberPositions.
                    GameGrid.Children.Add(frame, 0, 0);
                    _gridFrames[i, j] = frame;
                    _gridNumbers[i, j] = label;
                    _gridArrows[i, j] = arrow;
                }
            }
            UpdateNumbers();
        }

        private bool ValidateIndices(int row, int col)
        {
            return row >= 0 && row < _size && col >= 0 && col < _size;
        }

        /// <summary>
        /// Cancels each view's animations, then polls every millisecond until the earlier
        /// OnTileTapped has finished and cleared the list. This makes a new tap wait for the
        /// previous one to settle.
        /// </summary>
        private async Task CancelAnimations<T>(List<T> views) where T : VisualElement
        {
            if (!views.IsEmpty())
            {
                for (int i = 0; i < views.Count; i++)
                {
                    views[i].CancelAnimations();
                }

                while (!views.IsEmpty())
                {
                    await Task.Delay(1);
                }
            }
        }

        /// <summary>
        /// Waits for any earlier tap to finish, ignores taps after a win or outside the array, and
        /// starts the clock on the first real move. It then applies the tap, animates the cells
        /// that changed, repaints, and checks for a win.
        /// </summary>
        private async Task OnTileTapped(int row, int col)
        {
            await CancelAnimations(_animatedArrows);
            await CancelAnimations(_animatedFrames);

            if (_isCompleted)
            {
                return;
            }
            if (!ValidateIndices(row, col))
            {
                return;
            }
            if (!_time.IsRunning)
            {
                _time.Start();
            }

            AppServices.Instance.Sound.PlayClick();
            _moveCount++;

            // The snapshot lets the animation find which cells changed and from which angle and
            // color.
            int[,] gridBefore = (int[,])_grid.Clone();
            SwapTile(row, col);

            // Animation
            if (_animationMode == Options.PuzzleAnimationModes.Enabled)
            {
                List<Task> tasks = new List<Task> { };
                for (int i = 0; i < _size; i++)
                {
                    for (int j = 0; j < _size; j++)
                    {
                        if (gridBefore[i, j] != _grid[i, j])
                        {
                            int angleBefore = gridBefore[i, j] * (360 / _maxRotations);
                            int angleAfter = _grid[i, j] * (360 / _maxRotations);
                            // Keeps rotation going forward across the wrap. Example with
                            // _maxRotations 4: going from 3 to 0 gives 270 to 0, a difference of
                            // 270, so the target becomes 360. UpdateNumbers later resets the
                            // rotation to 0.
                            if (angleBefore - angleAfter > 179) angleAfter += 360;

                            Frame frame = _gridFrames[i, j];
                            Image arrow = _gridArrows[i, j];
                            tasks.Add(arrow.RotateTo(angleAfter, 100, Easing.CubicInOut));
                            Color colorBefore = frame.BackgroundColor;
                            Color colorAfter = GetTileColor(_grid[i, j]);
                            // Blends the background from the old tile color to the new one over
                            // 100 ms in 16 ms steps; this animation is not awaited.
                            frame.Animate("Color", (double v) =>
                            {
                                frame.BackgroundColor = InterpolateColor(colorBefore, colorAfter, v);
                            }, 16, 100, Easing.CubicInOut);
                            _animatedArrows.Add(arrow);
                            _animatedFrames.Add(frame);
                        }
                    }
                }
                if (tasks.Count > 0)
                {
                    await Task.WhenAll(tasks);
                }
            }

            UpdateNumbers();
            CheckResult();

            // Clearing these lists releases any later tap that is waiting in CancelAnimations.
            _animatedArrows.Clear();
            _animatedFrames.Clear();
        }

        /// <summary>
        /// In grayscale mode the color runs from dark at 0 to light at _maxRotations - 1. Example
        /// with 4 rotations: a value of 2 gives t = 2/3. In other modes every tile uses the neutral
        /// background.
        /// </summary>
        private Color GetTileColor(int number)
        {
            Color colorNeutral = (Color)Application.Current.Resources["ColorMediumBackground"];
            Color colorDark = (Color)Application.Current.Resources["ColorTorusTileDark"];
            Color colorLight = (Color)Application.Current.Resources["ColorTorusTileLight"];
            if (_colorMode == Options.ArrowGameColorModes.Grayscale)
            {
                double t = number / (double)(_maxRotations - 1);
                return InterpolateColor(colorDark, colorLight, t);
            }
            return colorNeutral;
        }

        /// <summary>
        /// Linear blend of RGB only; the result uses the Color constructor's default alpha.
        /// </summary>
        private Color InterpolateColor(Color color1, Color color2, double t)
        {
            return new Color((1.0 - t) * color1.R + t * color2.R,
                (1.0 - t) * color1.G + t * color2.G,
                (1.0 - t) * color1.B + t * color2.B);
        }

        /// <summary>
        /// Repaints every cell from _grid: background, label text (value + 1), arrow angle, hex
        /// visibility, and whether the frame shows the arrow or the number.
        /// </summary>
        private void UpdateNumbers()
        {
            bool showArrows = _displayMode == Options.ArrowGameDisplayModes.Arrows;
            for (int i = 0; i < _size; i++)
            {
                for (int j = 0; j < _size; j++)
                {
                    int number = _grid[i, j];
                    _gridFrames[i, j].BackgroundColor = GetTileColor(number);
                    _gridNumbers[i, j].Text = (number + 1).ToString();
                    // The step is an integer: 360 / 4 = 90 degrees per step.
                    _gridArrows[i, j].Rotation = number * (360 / _maxRotations);
                    _gridFrames[i, j].IsVisible = _isHexagonal ? CheckHexagonBounds(i, j) : true;
                    if (showArrows)
                    {
                        _gridFrames[i, j].Content = _gridArrows[i, j];
                    }
                    else
                    {
                        _gridFrames[i, j].Content = _gridNumbers[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// In hex mode, offsetY holds the horizontal margin and offsetX the vertical one. The hex
        /// board spans tile·(_widthFactor·(size-1)+1) across and tile·size down, and the offsets
        /// centre that area in GameGrid.
        /// </summary>
        private void GetGameGridOffset(out double offsetX, out double offsetY)
        {
            if (_isHexagonal)
            {
                offsetY = 0.5 * (GameGrid.Width - _tileSize * (_widthFactor * (_size - 1) + 1));
                offsetX = 0.5 * (GameGrid.Height - _tileSize * _size);
            }
            else
            {
                offsetX = 0.5 * (GameGrid.Width - _tileSize * _size);
                offsetY = 0.5 * (GameGrid.Height - _tileSize * _size);
            }
        }

        private void UpdateNumberPositions()
        {
            GetGameGridOffset(out double offsetX, out double offsetY);
            if (_isHexagonal)
            {
                for (int y = 0; y < _size; y++)
                {
                    for (int x = 0; x < _size; x++)
                    {
                        // Each hex row y becomes a vertical column, shifted by half a tile for
                        // each step away from the middle row. Example: size 5, tile 50, y = 0, x =
                        // 2 gives posY = (2 - 2·0.5)·50 = 50 and posX = 0.
                        double posY = (x - ((_size - 1) * 0.5 - y) * 0.5) * _tileSize;
                        double posX = y * _tileSize * _widthFactor;
                        Frame frame = _gridFrames[y, x];
                        frame.TranslationX = posX + offsetY;
                        frame.TranslationY = posY + offsetX;
                    }
                }
            }
            else
            {
                for (int y = 0; y < _size; y++)
                {
                    for (int x = 0; x < _size; x++)
                    {
                        double posX = x * _tileSize;
                        double posY = y * _tileSize;
                        Frame frame = _gridFrames[y, x];
                        frame.TranslationX = posX + offsetX;
                        frame.TranslationY = posY + offsetY;
                    }
                }
            }
        }

        private void UpdateNumberSizes()
        {
            if (GameGrid.Width <= 0.0 || GameGrid.Height <= 0.0) return;
            // Chooses the largest tile that fits both ways. Example: a square board of size 5 on
            // 300 by 300 gives min(300/5, 300/5) = 60. The frames become circles, and the arrows
            // take half the tile width.
            _tileSize = Math.Min(GameGrid.Width / ((_size - 1) *
                _widthFactor + 1.0), GameGrid.Height / _size);
            for (int i = 0; i < _size; i++)
            {
                for (int j = 0; j < _size; j++)
                {
                    Frame frame = _gridFrames[i, j];
                    frame.WidthRequest = _tileSize;
                    frame.HeightRequest = _tileSize;
                    frame.CornerRadius = (float)(_tileSize / 2.0);
                    _gridArrows[i, j].WidthRequest = _tileSize / 2.0;
                }
            }
        }

        /// <summary>
        /// The board is solved only when every cell is 0. On a win it dims the grid, stops the
        /// clock, records the best time on the game thread and marks the round complete. It then
        /// submits the stored best time and moves for the easy, medium, hard or expert size; other
        /// sizes submit nothing.
        /// </summary>
        private void CheckResult()
        {
            bool result = true;
            for (int i = 0; i < _size; i++)
            {
                for (int j = 0; j < _size; j++)
                {
                    if (_grid[i, j] != 0)
                    {
                        result = false;
                    }
                }
            }
            ClaimButton.IsVisible = result;
            GiveUpButton.IsVisible = !result;
            // The claim text is refreshed on every check, so it always shows the current round's
            // star reward.
            ClaimButton.Text = Localization.Format(Localization.Get("Minigame9"), Localization.Pluralize("Star", _starReward));
            if (result)
            {
                GameGrid.Opacity = 0.7;
                _time.Stop();
                TimeSpan time = TimeSpan.FromMilliseconds(_time.ElapsedMilliseconds);
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    _app.Minigames.Arrow.TrySetBestTime(_encodedSize, time, _moveCount);
                });
                _isCompleted = true;

                Minigame.BestTime bestTime = _app.Minigames.Arrow.GetBestTime(_encodedSize);
                if (bestTime != null)
                {
                    long timeInMs = (long)bestTime.Time;
                    long moves = bestTime.Moves;
                    if (_encodedSize == _app.Minigames.Arrow.EasySize)
                    {
                        AppServices.Instance.GameServices.SubmitArrowPuzzleEasyScore(timeInMs, moves, _app.Session);
                    }
                    else if (_encodedSize == _app.Minigames.Arrow.MediumSize)
                    {
                        AppServices.Instance.GameServices.SubmitArrowPuzzleMediumScore(timeInMs, moves, _app.Session);
                    }
                    else if (_encodedSize == _app.Minigames.Arrow.HardSize)
                    {
                        AppServices.Instance.GameServices.SubmitArrowPuzzleHardScore(timeInMs, moves, _app.Session);
                    }
                    else if (_encodedSize == _app.Minigames.Arrow.ExpertSize)
                    {
                        AppServices.Instance.GameServices.SubmitArrowPuzzleExpertScore(timeInMs, moves, _app.Session);
                    }
                }
            }
        }

        /// <summary>
        /// With restart mode on, Restart pays the reward and starts a new round. Otherwise closing
        /// the popup pays it in OnDisappearing.
        /// </summary>
        private async void OnClaimClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            if (_restartMode == Options.PuzzleRestartModes.Enabled)
            {
                _app.TimeUpdater.SynchronizeWithGameThread(() =>
                {
                    Restart();
                });
            }
            else
            {
                await Popup.PopAsync(Navigation);
            }
        }

        private async void OnSettingsTapped(object sender, TouchActionEventArgs e)
        {
            if (e.Type == TouchActionType.Released)
            {
                AppServices.Instance.Sound.PlayClick();
                // The callback runs after the settings change: it reloads the options, repaints
                // with the new color and display modes, and re-applies tile sizes.
                ArrowGameSettings content = new ArrowGameSettings(_app, () =>
                {
                    UpdateOptions();
                    UpdateNumbers();
                    UpdateNumberSizes();
                });
                await Popup.TryPush(Navigation, content);
            }
        }

        /// <summary>
        /// Asks for confirmation: one button closes the game without a reward unless the round was
        /// won, and the other restarts it.
        /// </summary>
        private async void OnGiveUpClicked(object sender, EventArgs e)
        {
            AppServices.Instance.Sound.PlayClick();
            GenericPopup popup = GenericPopup.CreateConfirmation(_app);
            popup.Title = Localization.Get("MinigameArrowGameTitle");
            popup.Message2 = Localization.Get("Minigame8");
            popup.Button3Label = Localization.Get("MinigameRestart");
            popup.Button1ActionAsync += async () =>
            {
                await Popup.PopAsync(Navigation);
            };
            popup.Button3Action += () => Restart();
            await Popup.TryPush(Navigation, popup);
        }

        /// <summary>
        /// Runs on the timer's thread. It reads the best time on the game thread, then updates both
        /// labels on the main thread. With no best time recorded, the best label shows "-".
        /// </summary>
        private void UpdateTime()
        {
            Minigame.BestTime bestTime = null;
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                bestTime = _app.Minigames.Arrow.GetBestTime(_encodedSize);
                return bestTime;
            });
            Device.BeginInvokeOnMainThread(() =>
            {
                TimeLabel.Text = Minigame.GetTimeString(_time);
                BestTimeLabel.Text = bestTime != null ? Minigame.GetTimeString(bestTime.Time) : "-";
            });
        }

        /// <summary>
        /// Copies the four puzzle options on the game thread; the game reads these cached values
        /// instead of _app.Options.
        /// </summary>
        private void UpdateOptions()
        {
            _app.TimeUpdater.SynchronizeWithGameThread(() =>
            {
                _colorMode = _app.Options.ArrowGameColorMode;
                _displayMode = _app.Options.ArrowGameDisplayMode;
                _animationMode = _app.Options.ArrowGameAnimationMode;
                _restartMode = _app.Options.ArrowGameRestartMode;
            });
        }
    }
}
