using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FifteenGame : PopupContentView
	{
		App _app;

		int _size;
		int _starReward;
		Func<int> _getReward;

		/// <summary>
		/// Each cell holds a tile number from 1 to _size², laid out by [row, column]. The number
		/// _size² is the gap, so the solved grid counts up row by row and ends with the gap.
		/// </summary>
		int[,] _grid;
		int _gapRow;
		int _gapCol;
		/// <summary>
		/// Labels and frames are indexed by a tile's solved position, not by where the tile
		/// currently sits. The frame at the last position belongs to the gap and stays hidden.
		/// </summary>
		Label[,] _gridNumbers;
		Frame[,] _gridFrames;

		Stopwatch _time = new Stopwatch();
		System.Threading.Timer _timer;
		long _moveCount;

		/// <summary>
		/// The cell each touch is over, by touch id, so that hover control slides a tile only
		/// when a finger enters its cell.
		/// </summary>
		Dictionary<long, int> _currentRows = new Dictionary<long, int>();
		Dictionary<long, int> _currentCols = new Dictionary<long, int>();

		/// <summary>
		/// The four cells sharing an edge with a cell: up, down, left, right.
		/// </summary>
		static readonly int[] RowSteps = { -1, 1, 0, 0 };
		static readonly int[] ColSteps = { 0, 0, -1, 1 };

		bool _isCompleted;
		/// <summary>
		/// Touches since the round began. A round solved within its first touch (a finger dragged
		/// over the tiles with hover control) is solved with one hand.
		/// </summary>
		int _touchCount;

		Options.FifteenGameColorModes _colorMode;
		Options.PuzzleHoverControlModes _hoverMode;
		Options.PuzzleAnimationModes _animationMode;
		Options.PuzzleRestartModes _restartMode;

		public FifteenGame(App app, int size, Func<int> getReward)
		{
			_app = app;
			_size = size;
			_getReward = getReward;
			_starReward = _getReward();

			InitializeComponent();
			UpdateOptions();
			GenerateGrid();
			CreateGridUI();
			Restart();

			Title = Localization.Get("Minigame1");
			GameGrid.IsClippedToBounds = true;
			CloseWhenBackgroundIsClicked = false;
			DisableOnBackButtonPressed = true;

			GameGrid.PropertyChanged += OnGameGridPropertyChanged;
			// Created stopped. StartTimerUI then ticks it every 50 ms.
			_timer = new System.Threading.Timer(s => UpdateTime(), null, -1, -1);
			StartTimerUI();
		}

		int _sizeAllocationPass = 0;

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (width > 0 && height > 0)
			{
				// Pass one makes the grid square using its width. Pass two shrinks both sides to
				// the smaller side and centres it. Later allocations change nothing.
				if (_sizeAllocationPass == 0)
				{
					_sizeAllocationPass++;
					GameGrid.HeightRequest = GameGrid.Width;
				}
				else if (_sizeAllocationPass <= 1)
				{
					_sizeAllocationPass++;
					var sideLength = Math.Min(GameGrid.Width, GameGrid.Height);
					GameGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
					GameGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
					GameGrid.WidthRequest = sideLength;
					GameGrid.HeightRequest = sideLength;
				}
			}
		}

		void OnGameGridPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Tile sizes and positions are derived from the grid size, so they are recomputed
			// whenever it changes.
			if (e.PropertyName == "Width" || e.PropertyName == "Height")
			{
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

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			_timer.Dispose();
			ApplyReward();
		}

		/// <summary>
		/// Stars are granted only when the player leaves or restarts after solving. Restart clears
		/// _isCompleted right after calling this, so a solve is paid once.
		/// </summary>
		void ApplyReward()
		{
			if (_isCompleted)
			{
				_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Stars.MinigameAmount += BigNumber.From(_starReward));
			}
		}

		#region Timer UI

		private void StartTimerUI()
		{
			// OnResume or OnSleep can arrive after OnDisappearing has disposed the timer.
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
				_timer.Change(-1, -1);
			}
			catch (ObjectDisposedException) { }
		}

		#endregion

		void GenerateGrid()
		{
			_grid = CreateGrid();
			_gapRow = _size - 1;
			_gapCol = _size - 1;
		}

		void Restart()
		{
			// Pays a completed round before _isCompleted is reset, so claiming with an immediate
			// restart still awards stars.
			ApplyReward();
			ShuffleGrid();
			UpdateNumbers();
			UpdateNumberPositions();
			// Not started here. The first move starts it.
			_time = new Stopwatch();
			_moveCount = 0;
			_touchCount = 0;
			_isCompleted = false;
			_currentRows.Clear();
			_currentCols.Clear();
			// The reward for the next round is read again here.
			_starReward = _getReward();

			ClaimButton.IsVisible = false;
			GiveUpButton.IsVisible = true;
			GameGrid.Opacity = 1;
		}

		int[,] CreateGrid()
		{
			var grid = new int[_size, _size];  // 2d array [row, column]

			int n = 1;
			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
					grid[row, col] = n++;

			return grid;
		}

		void ShuffleGrid()
		{
			// Generate accessible configuration
			do
			{
				// Repeats the whole shuffle until the result is more than two moves from solved.
				var rand = new Random();
				int cells = _size * _size;

				// Every order of the cells, the gap's included, is equally likely.
				for (int i = cells - 1; i > 0; i--)
				{
					int j = rand.Next(0, i + 1);
					Swap(ref _grid[i / _size, i % _size], ref _grid[j / _size, j % _size]);
				}

				FindGap();

				// Only half of the orders can be reached by sliding. Swapping two tiles turns an
				// unreachable order into a reachable one. Row 0 or row 1 is free of the gap.
				if (!IsSolvable(_grid))
				{
					int row = _gapRow == 0 ? 1 : 0;
					Swap(ref _grid[row, 0], ref _grid[row, 1]);
				}
			}
			while (IsConfigurationForbidden());
		}

		void FindGap()
		{
			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
				{
					if (_grid[row, col] == _size * _size)
					{
						_gapRow = row;
						_gapCol = col;
					}
				}
		}

		/// <summary>
		/// A slide along a row keeps the order of the tiles read row by row. A slide along a
		/// column carries one tile past the _size−1 tiles between its cell and the gap's, and
		/// moves the gap one row. So the count of inversions (pairs of tiles in the wrong order),
		/// plus on an even size the gap's distance from the bottom row, keeps its parity on every
		/// slide. The solved grid has it even.
		/// </summary>
		bool IsSolvable(int[,] grid)
		{
			int cells = _size * _size;
			int inversions = 0;
			int gapRow = 0;

			for (int i = 0; i < cells; i++)
			{
				int tile = grid[i / _size, i % _size];
				if (tile == cells)
				{
					gapRow = i / _size;
					continue;
				}

				for (int j = i + 1; j < cells; j++)
				{
					// The gap counts as the last tile, so it never forms an inversion.
					if (grid[j / _size, j % _size] < tile) inversions++;
				}
			}

			if (_size % 2 == 0) inversions += _size - 1 - gapRow;

			return inversions % 2 == 0;
		}

		bool IsConfigurationForbidden()
		{
			// Depths 0 to 2 reject a shuffle that is already solved or is one or two moves from
			// solved.
			for (var depth = 0; depth <= 2; depth++)
			{
				if (IsConfigurationForbidden(_grid, _gapRow, _gapCol, depth)) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true if this grid is solved after exactly depth more moves. Each level branches
		/// into at most four grids, one per tile next to the gap.
		/// </summary>
		bool IsConfigurationForbidden(int[,] grid, int gapRow, int gapCol, int depth)
		{
			if (depth == 0) return IsSolved(grid);

			// Derive all possible configurations and recurse
			for (int i = 0; i < RowSteps.Length; i++)
			{
				int row = gapRow + RowSteps[i];
				int col = gapCol + ColSteps[i];
				if (!ValidateIndices(row, col)) continue;

				var newGrid = grid.Clone() as int[,];
				Swap(ref newGrid[row, col], ref newGrid[gapRow, gapCol]);
				if (IsConfigurationForbidden(newGrid, row, col, depth - 1)) return true;
			}

			return false;
		}

		bool IsSolved(int[,] grid)
		{
			int n = 1;
			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
				{
					if (grid[row, col] != n)
						return false;

					n++;
				}

			return true;
		}

		void Swap(ref int v0, ref int v1)
		{
			int c = v0;
			v0 = v1;
			v1 = c;
		}

		bool ValidateIndices(int row, int col)
		{
			return row >= 0 && row < _size && col >= 0 && col < _size;
		}

		/// <summary>
		/// Only a tile sharing an edge with the gap can slide.
		/// </summary>
		bool IsNextToGap(int row, int col)
		{
			return Math.Abs(row - _gapRow) + Math.Abs(col - _gapCol) == 1;
		}

		// Slides the tile at row, col into the gap, which takes the tile's place.
		void MoveTile(int row, int col)
		{
			Swap(ref _grid[row, col], ref _grid[_gapRow, _gapCol]);
			_gapRow = row;
			_gapCol = col;
		}

		void CreateGridUI()
		{
			_gridNumbers = new Label[_size, _size];
			_gridFrames = new Frame[_size, _size];

			for (var row = 0; row < _size; row++)
				for (var col = 0; col < _size; col++)
				{
					var label = new Label
					{
						Style = base.Resources["GridElementText"] as Style,
						FontSize = _size <= 3 ? (short)Application.Current.Resources["FontSize28"] : (short)Application.Current.Resources["FontSize22"]
					};

					var frame = new Frame
					{
						Style = base.Resources["GridElementFrame"] as Style,
						Content = label
					};

					// Every frame sits in cell 0,0. Position comes only from TranslationX/Y, which
					// act as top-left offsets because of Start alignment.
					GameGrid.Children.Add(frame, 0, 0);

					_gridNumbers[row, col] = label;
					_gridFrames[row, col] = frame;
				}

			UpdateNumbers();
		}

		async void OnGridTouch(object sender, TouchActionEventArgs e)
		{
			if (_isCompleted) return;

			GetRowCol(e.Location.X, e.Location.Y, GameGrid.Width, GameGrid.Height, out int row, out int col);

			if (e.Type == TouchActionType.Pressed)
			{
				_touchCount++;
				_currentRows[e.Id] = row;
				_currentCols[e.Id] = col;
				await OnTileTapped(row, col);
			}
			else if (e.Type == TouchActionType.Moved)
			{
				// With hover control a finger slides each tile whose cell it enters, so a drag
				// can make several moves. Moves from an unregistered id are ignored.
				if (_hoverMode == Options.PuzzleHoverControlModes.Enabled && _currentRows.ContainsKey(e.Id) &&
					(_currentRows[e.Id] != row || _currentCols[e.Id] != col))
				{
					_currentRows[e.Id] = row;
					_currentCols[e.Id] = col;
					await OnTileTapped(row, col);
				}
			}
			else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased || e.Type == TouchActionType.Cancelled)
			{
				_currentRows.Remove(e.Id);
				_currentCols.Remove(e.Id);
			}
		}

		void GetRowCol(double xl, double yl, double width, double height, out int row, out int col)
		{
			// Clamped to 0.._size−1, so touches outside the grid map to edge tiles. At size 4 with
			// height 400, y = 250 gives row 2.
			row = Math.Max(0, Math.Min((int)(_size * yl / height), _size - 1));
			col = Math.Max(0, Math.Min((int)(_size * xl / width), _size - 1));
		}

		async Task OnTileTapped(int row, int col)
		{
			// A tile away from the gap doesn't move, and the touch costs no move.
			if (_isCompleted || !ValidateIndices(row, col) || !IsNextToGap(row, col)) return;

			// The clock starts on the first move, not when the popup opens.
			if (!_time.IsRunning)
				_time.Start();

			AppServices.Instance.Sound.PlayClick();

			_moveCount++;
			MoveTile(row, col);
			CheckResult();

			await AnimateFrameTranslations();
		}

		async Task AnimateFrameTranslations()
		{
			var tasks = new List<Task>();

			var duration = _animationMode == Options.PuzzleAnimationModes.Enabled ? 100U : 0U;

			double tileWidth = GameGrid.Width / _size;
			double tileHeight = GameGrid.Height / _size;

			for (int row = 0; row < _size; row++)
			{
				for (int col = 0; col < _size; col++)
				{
					double x = col * tileWidth;
					double y = row * tileHeight;

					int tile = _grid[row, col] - 1;  // Zero-indexed grid
					var frame = _gridFrames[tile / _size, tile % _size];

					// Tiles within 1 px of their target aren't animated. Only the tile that slid
					// is further away, by one tile.
					if (Math.Abs(x - frame.TranslationX) > 1 || Math.Abs(y - frame.TranslationY) > 1)
					{
						tasks.Add(frame.TranslateTo(x, y, duration));
					}
				}
			}

			await Task.WhenAll(tasks.ToArray());

			// Snaps every frame to its exact position after the animations finish.
			UpdateNumberPositions();
		}

		void UpdateNumbers()
		{
			var neutralColor = (Color)Application.Current.Resources["ColorMediumBackground"];
			var tileDarkColor = (Color)Application.Current.Resources["ColorTorusTileDark"];
			var tileLightColor = (Color)Application.Current.Resources["ColorTorusTileLight"];

			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
				{
					Color tileColor = neutralColor;
					// Colour follows the tile's solved position, so each colour travels with its
					// tile.
					var n = row * _size + col;
					var number = n + 1;

					if (_colorMode == Options.FifteenGameColorModes.Grayscale)
					{
						// Runs from 0 for tile 1 to 1 for the last tile before the gap.
						tileColor = InterpolateColor(tileDarkColor, tileLightColor, n / (double)(_size * _size - 2));
					}
					else if (_colorMode == Options.FifteenGameColorModes.Fringe)
					{
						// The top row and the left column form the outer fringe, band 0. Without
						// them the rest is a board one smaller, whose top row and left column form
						// band 1, and so on up to band _size−2 around the gap. At size 4, tiles 1
						// to 5, 9 and 13 get 0 and tiles 11, 12 and 15 get 1.
						tileColor = InterpolateColor(tileDarkColor, tileLightColor, Math.Min(row, col) / (double)(_size - 2));
					}

					_gridFrames[row, col].BackgroundColor = tileColor;
					_gridFrames[row, col].IsVisible = number != _size * _size;
					_gridNumbers[row, col].Text = number.ToString();
				}
		}

		Color InterpolateColor(Color color1, Color color2, double t)
		{
			return new Color(
				(1 - t) * color1.R + t * color2.R,
				(1 - t) * color1.G + t * color2.G,
				(1 - t) * color1.B + t * color2.B);
		}

		void UpdateNumberSizes()
		{
			double tileWidth = GameGrid.Width / _size;
			double tileHeight = GameGrid.Height / _size;

			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
				{
					var frame = _gridFrames[row, col];
					frame.WidthRequest = tileWidth;
					frame.HeightRequest = tileHeight;
				}
		}

		void UpdateNumberPositions()
		{
			double tileWidth = GameGrid.Width / _size;
			double tileHeight = GameGrid.Height / _size;

			// NOTE: grid = [row, col] not [col, row]
			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
				{
					double rectX = col * tileWidth;
					double rectY = row * tileHeight;

					int tile = _grid[row, col] - 1;  // Zero-indexed grid
					var frame = _gridFrames[tile / _size, tile % _size];

					frame.TranslationX = rectX;
					frame.TranslationY = rectY;
				}
		}

		void CheckResult()
		{
			bool completed = IsSolved(_grid);

			ClaimButton.IsVisible = completed;
			GiveUpButton.IsVisible = !completed;
			ClaimButton.Text = Localization.Format(Localization.Get("Minigame9"), Localization.Pluralize("Star", _starReward));

			if (completed)
			{
				GameGrid.Opacity = 0.7d;

				_time.Stop();
				var time = TimeSpan.FromMilliseconds(_time.ElapsedMilliseconds);
				_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Minigames.Fifteen.TrySetBestTime(_size, time, _moveCount));
				if (_touchCount == 1)
					_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Achievements.FlagOneHandedPuzzler = true);
				_isCompleted = true;

				var bestTime = _app.Minigames.Fifteen.GetBestTime(_size);

				if (bestTime != null)
				{
					var timeMs = (long) bestTime.Time;
					var moves = bestTime.Moves;

					// Only the three named sizes go to a leaderboard.
					if (_size == _app.Minigames.Fifteen.EasySize)
					{
						AppServices.Instance.GameServices.Submit15PuzzleEasyScore(timeMs, moves, _app.Session);
					}
					else if (_size == _app.Minigames.Fifteen.MediumSize)
					{
						AppServices.Instance.GameServices.Submit15PuzzleMediumScore(timeMs, moves, _app.Session);
					}
					else if (_size == _app.Minigames.Fifteen.HardSize)
					{
						AppServices.Instance.GameServices.Submit15PuzzleHardScore(timeMs, moves, _app.Session);
					}
				}
			}
		}

		async void OnClaimClicked(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();

			if (_restartMode == Options.PuzzleRestartModes.Enabled) _app.TimeUpdater.SynchronizeWithGameThread(() => Restart());
			else await Popup.PopAsync(Navigation);
		}

		async void OnSettingsTapped(object sender, TouchActionEventArgs e)
		{
			if (e.Type == TouchActionType.Released)
			{
				AppServices.Instance.Sound.PlayClick();
				// After the settings close, options are reloaded and tiles recoloured.
				await Popup.TryPush(Navigation, new FifteenGameSettings(_app, () => { UpdateOptions(); UpdateNumbers(); }));
			}
		}

		async void OnGiveUpClicked(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();

			var popup = GenericPopup.CreateConfirmation(_app);
			popup.Title = Localization.Get("Minigame1");
			popup.Message2 = Localization.Get("Minigame8");
			popup.Button3Label = Localization.Get("MinigameRestart");
			popup.Button1ActionAsync += async () => { await Popup.PopAsync(Navigation); };
			popup.Button3Action += () => Restart();
			await Popup.TryPush(Navigation, popup);
		}

		void UpdateTime()
		{
			Minigame.BestTime bestTime = null;

			// Called on the timer thread. The best time is read on the game thread and the labels
			// are set on the main thread.
			_app.TimeUpdater.SynchronizeWithGameThread(() => bestTime = _app.Minigames.Fifteen.GetBestTime(_size));

			Device.BeginInvokeOnMainThread(() =>
			{
				TimeLabel.Text = Minigame.GetTimeString(_time);
				BestTimeLabel.Text = bestTime != null ? Minigame.GetTimeString(bestTime.Time) : "-";
			});
		}

		void UpdateOptions()
		{
			_app.TimeUpdater.SynchronizeWithGameThread(() =>
			{
				_colorMode = _app.Options.FifteenGameColorMode;
				_hoverMode = _app.Options.FifteenGameHoverMode;
				_animationMode = _app.Options.FifteenGameAnimationMode;
				_restartMode = _app.Options.FifteenGameRestartMode;
			});
		}
	}
}
