/*
 * Runs a torus sliding puzzle in a popup: a square grid of numbered tiles whose rows and columns
 * shift cyclically, solved when the numbers read 1 to size² in row-major order. The int grid holds
 * the logical state and is shuffled by random one-step shifts until it is at least three shifts
 * from solved. Each tile keeps one Frame for its life, placed by translation and animated toward
 * the cell that holds its number. Touches either lock to one row or column and shift by the
 * rounded drag on release, or, in free mode, shift one cell each time a tracked finger crosses a
 * tile border. Every shift goes through the swipe handlers, which start the stopwatch, count moves
 * and check for completion; completion records the best time and submits a score for three known
 * sizes, and stars are credited when the round restarts or the popup disappears.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TorusGame : PopupContentView
	{
		App _app;

		int _size;
		/// <summary>
		/// Stars credited for the current round; reread from _getReward at each restart, only after
		/// any pending reward has been applied with the old value.
		/// </summary>
		int _starReward;
		Func<int> _getReward;

		/// <summary>
		/// Logical board: _grid[row, col] holds the 1-based tile number at that cell.
		/// </summary>
		int[,] _grid;
		/// <summary>
		/// Labels and frames are indexed by tile identity, not position: [r, c] always shows number
		/// r * _size + c + 1 and is moved by translation to wherever _grid holds that number.
		/// </summary>
		Label[,] _gridNumbers;
		Frame[,] _gridFrames;

		Stopwatch _time = new Stopwatch();
		/// <summary>
		/// Lock mode only: the press location fixes the drag delta and the dragged row or column,
		/// and the previous move location drives incremental translation.
		/// </summary>
		Point _touchedPoint;
		Point _lastTouchedPoint;
		System.Threading.Timer _timer;
		long _moveCount;

		/// <summary>
		/// Free mode only, keyed by touch id so several fingers can drag at once: last recorded
		/// position and the cell last reached. Entries are written on press and not removed.
		/// </summary>
		Dictionary<long, Point> _lastTouchPositions = new Dictionary<long, Point>();
		Dictionary<long, int> _currentRows = new Dictionary<long, int>();
		Dictionary<long, int> _currentCols = new Dictionary<long, int>();

		RowColLocked _rowColLocked;
		enum RowColLocked { None, Row, Col }
		/// <summary>
		/// _isPressed makes lock mode ignore extra presses during a drag; _isCompleted blocks input
		/// once solved and gates the star reward.
		/// </summary>
		bool _isPressed;
		bool _isCompleted;

		Options.TorusGameColorModes _colorMode;
		Options.PuzzleFreeControlModes _freeControlMode;
		Options.PuzzleAnimationModes _animationMode;
		Options.PuzzleRestartModes _restartMode;

		public TorusGame(App app, int size, Func<int> getReward)
		{
			_app = app;
			_size = size;
			_getReward = getReward;
			_starReward = _getReward();

			InitializeComponent();
			UpdateOptions();
			GenerateGrid();
			CreateGridUI();
			// ApplyReward inside Restart does nothing here because _isCompleted is still false.
			Restart();

			Title = Localization.Get("Minigame2");
			GameGrid.IsClippedToBounds = true;
			CloseWhenBackgroundIsClicked = false;
			DisableOnBackButtonPressed = true;

			GameGrid.PropertyChanged += OnGameGridPropertyChanged;
			// Created disabled with due time -1; StartTimerUI then fires UpdateTime every 50 ms on
			// a thread-pool thread.
			_timer = new System.Threading.Timer(s => UpdateTime(), null, -1, -1);
			StartTimerUI();
		}

		/// <summary>
		/// Counts layout passes with a positive size; only the first two adjust GameGrid.
		/// </summary>
		int _sizeAllocationPass = 0;

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (width > 0 && height > 0)
			{
				if (_sizeAllocationPass == 0)
				{
					_sizeAllocationPass++;
					// First pass: request a height equal to the current width to make the grid
					// square.
					GameGrid.HeightRequest = GameGrid.Width;
				}
				else if (_sizeAllocationPass <= 1)
				{
					_sizeAllocationPass++;
					// Second pass: if the height could not match, shrink both sides to the smaller
					// one and center the grid.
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
			if (e.PropertyName == "Width" || e.PropertyName == "Height")
			{
				// Frames are sized and placed from GameGrid's actual size, so both must be
				// recomputed whenever it changes.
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

			// The timer is disposed here, so the timer helpers catch ObjectDisposedException for
			// any later resume or sleep.
			_timer.Dispose();
			ApplyReward();
		}

		void ApplyReward()
		{
			if (_isCompleted)
			{
				// Runs on the game thread since the star total is game state. Also called by
				// Restart, which clears _isCompleted right after, so a completed round is credited
				// once.
				_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Stars.MinigameAmount += BigNumber.From(_starReward));
			}
		}

		#region Timer UI

		private void StartTimerUI()
		{
			try
			{
				// Due time 0 fires at once, then every 50 ms.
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
		}

		void Restart()
		{
			ApplyReward();
			// Shuffle must come before UpdateNumberPositions so frames snap to the new layout. The
			// stopwatch is replaced and only starts on the first move.
			ShuffleGrid();
			UpdateNumbers();
			UpdateNumberPositions();
			_time = new Stopwatch();
			_moveCount = 0;
			_isCompleted = false;
			_starReward = _getReward();

			ClaimButton.IsVisible = false;
			GiveUpButton.IsVisible = true;
			GameGrid.Opacity = 1;
		}

		int[,] CreateGrid()
		{
			var grid = new int[_size, _size];  // 2d array [row, column]

			// Solved layout in row-major order; size 3 gives rows 1 2 3 / 4 5 6 / 7 8 9.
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
				// Each attempt makes 100 random one-step shifts: 50 rows and 50 columns, each by
				// +1 or -1.
				var rand = new Random();

				// Randomize
				for (int i = 0; i < 50; i++)
				{
					int index = rand.Next(0, _size);
					int direction = rand.Next(0, 2) * 2 - 1;  // {0,1}->{-1,1}
					ShiftHorizontal(index, direction);

					index = rand.Next(0, _size);
					direction = rand.Next(0, 2) * 2 - 1;
					ShiftVertical(index, direction);
				}
			}
			while (IsConfigurationForbidden());
		}

		bool IsConfigurationForbidden()
		{
			// Rejects the solved board and any board reachable from it within one or two shifts of
			// any amount; since shifts are invertible, an accepted board needs at least three
			// shifts.
			for (var depth = 0; depth <= 2; depth++)
			{
				if (IsConfigurationForbidden(_grid, depth)) return true;
			}

			return false;
		}

		/// <summary>
		/// True if exactly depth shifts from grid can reach the solved board. Each level tries
		/// every row and column with every forward amount 1 to _size-1 on a clone, which also
		/// covers backward shifts cyclically: 2·_size·(_size-1) branches, so size 4 gives 24 per
		/// level and 576 boards at depth 2.
		/// </summary>
		bool IsConfigurationForbidden(int[,] grid, int depth)
		{
			// If configuration is initial configuration return true
			if (depth == 0)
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

			// Derive all possible configurations and recurse
			for (int index = 0; index < _size; index++)
			{
				for (int direction = 1; direction < _size; direction++)   // Count how many forwards
				{
					var newGrid = grid.Clone() as int[,];
					ShiftHorizontal(newGrid, index, direction);
					if (IsConfigurationForbidden(newGrid, depth - 1)) return true;

					newGrid = grid.Clone() as int[,];
					ShiftVertical(newGrid, index, direction);
					if (IsConfigurationForbidden(newGrid, depth - 1)) return true;
				}
			}

			return false;
		}

		void Swap(ref int v0, ref int v1)
		{
			int c = v0;
			v0 = v1;
			v1 = c;
		}

		// Shift row forwards for positive direction
		void ShiftHorizontal(int row, int direction)
		{
			ShiftHorizontal(_grid, row, direction);
		}

		// Shift row forwards for positive direction
		void ShiftHorizontal(int[,] grid, int row, int direction)
		{
			int iterations = Math.Abs(direction);

			if (direction < 0)
			{
				for (int i = 0; i < iterations; i++)
				{
					// Move back
					for (int col = 0; col < _size - 1; col++)
					{
						Swap(ref grid[row, col], ref grid[row, col + 1]);
					}
				}
			}
			else
			{
				for (int i = 0; i < iterations; i++)
				{
					for (int col = _size - 1; col > 0; col--)
					{
						Swap(ref grid[row, col - 1], ref grid[row, col]);
					}
				}
			}
		}

		// Shift column downwards for positive direction
		void ShiftVertical(int col, int direction)
		{
			ShiftVertical(_grid, col, direction);
		}

		// Shift column downwards for positive direction
		void ShiftVertical(int[,] grid, int col, int direction)
		{
			int iterations = Math.Abs(direction);

			if (direction < 0)
			{
				for (int i = 0; i < iterations; i++)
				{ // Move up
					for (int row = 0; row < _size - 1; row++)
					{
						Swap(ref grid[row, col], ref grid[row + 1, col]);
					}
				}

			}
			else // Move down
			{
				for (int i = 0; i < iterations; i++)
				{
					for (int row = _size - 1; row > 0; row--)
					{
						Swap(ref grid[row - 1, col], ref grid[row, col]);
					}
				}
			}
		}

		void CreateGridUI()
		{
			_gridNumbers = new Label[_size, _size];
			_gridFrames = new Frame[_size, _size];

			for (var row = 0; row < _size; row++)
				for (var col = 0; col < _size; col++)
				{
					// Font shrinks with board size: up to 3 uses FontSize28, up to 5 FontSize22,
					// larger FontSize18.
					var label = new Label
					{
						Style = base.Resources["GridElementText"] as Style,
						FontSize = _size <= 3 ? (short)Application.Current.Resources["FontSize28"] : _size <= 5 ? (short)Application.Current.Resources["FontSize22"] : (short)Application.Current.Resources["FontSize18"]
					};

					var frame = new Frame
					{
						Style = base.Resources["GridElementFrame"] as Style,
						Content = label
					};

					// Every frame sits in cell (0, 0) and is positioned only by TranslationX/Y, so
					// tiles can slide and wrap; the grid clips those past its edges.
					GameGrid.Children.Add(frame, 0, 0);

					_gridNumbers[row, col] = label;
					_gridFrames[row, col] = frame;
				}

			UpdateNumbers();
		}

		async void OnGridTouch(object sender, TouchActionEventArgs e)
		{
			if (_isCompleted) return;

			if (_freeControlMode == Options.PuzzleFreeControlModes.Disabled)
			{
				await OnGridTouchLockMode(e);
			}
			else
			{
				await OnGridTouchFreeMode(e);
			}
		}

		async Task OnGridTouchLockMode(TouchActionEventArgs e)
		{
			var tileWidth = GameGrid.Width / _size;
			var tileHeight = GameGrid.Height / _size;

			int currentRow, currentCol;
			// Uses the press location, so the dragged row or column is the one first touched, not
			// the finger's current cell.
			GetRowCol(_touchedPoint.X, _touchedPoint.Y, GameGrid.Width, GameGrid.Height, out currentRow, out currentCol);

			var deltaX = e.Location.X - _touchedPoint.X;
			var deltaY = e.Location.Y - _touchedPoint.Y;
			var dx = Math.Abs(deltaX);
			var dy = Math.Abs(deltaY);

			if (e.Type == TouchActionType.Pressed && !_isPressed)
			{
				_touchedPoint = e.Location;
				_lastTouchedPoint = e.Location;
				_rowColLocked = RowColLocked.None;
				_isPressed = true;
			}
			else if (_isPressed && (e.Type == TouchActionType.Released || e.Type == TouchActionType.LongpressReleased))
			{
				if (_rowColLocked == RowColLocked.Row)
				{
					// Rounds the drag to whole tiles, half away from zero: with 100-wide tiles,
					// +130 gives (int)1.8 = 1 and -160 gives (int)-2.1 = -2.
					var direction = (int)(deltaX / tileWidth + Math.Sign(deltaX) * 0.5);
					OnHorizontalSwipe(currentRow, direction);
				}
				else if (_rowColLocked == RowColLocked.Col)
				{
					var direction = (int)(deltaY / tileHeight + Math.Sign(deltaY) * 0.5);
					OnVerticalSwipe(currentCol, direction);
				}
				_isPressed = false;
				// Animates every frame onto its cell, which also snaps back a drag shorter than
				// half a tile or one that never locked.
				await AnimateFrameTranslations();
			}
			else if (_isPressed && e.Type == TouchActionType.Moved)
			{
				// First check for dragging
				if (dx > dy && dx > 3 && _rowColLocked == RowColLocked.None || _rowColLocked == RowColLocked.Row)
				{
					_rowColLocked = RowColLocked.Row;

					for (int col = 0; col < _size; col++)
					{
						int tile = _grid[currentRow, col] - 1;
						var frame = _gridFrames[tile / _size, tile % _size];

						// Moves by the delta since the previous event, wrapped by the grid width
						// so the tile center stays in [0, Width]: width 300, tiles 100, a frame at
						// 200 moved +80 would center at 330, so dx2 becomes -220 and it lands at
						// -20, reappearing on the left.
						var dx2 = e.Location.X - _lastTouchedPoint.X;
						while (frame.TranslationX + tileWidth / 2.0 + dx2 > GameGrid.Width) dx2 -= GameGrid.Width;
						while (frame.TranslationX + tileWidth / 2.0 + dx2 < 0) dx2 += GameGrid.Width;
						frame.TranslationX += dx2;
					}
				}
				else if (dy > dx && dy > 3 && _rowColLocked == RowColLocked.None || _rowColLocked == RowColLocked.Col)
				{
					_rowColLocked = RowColLocked.Col;

					for (int row = 0; row < _size; row++)
					{
						int tile = _grid[row, currentCol] - 1;
						var frame = _gridFrames[tile / _size, tile % _size];

						var dy2 = e.Location.Y - _lastTouchedPoint.Y;
						while (frame.TranslationY + tileHeight / 2.0 + dy2 > GameGrid.Height) dy2 -= GameGrid.Height;
						while (frame.TranslationY + tileHeight / 2.0 + dy2 < 0) dy2 += GameGrid.Height;
						frame.TranslationY += dy2;
					}
				}

				// Deltas above are incremental, so the reference point advances on each move.
				_lastTouchedPoint = e.Location;
			}
		}

		async Task OnGridTouchFreeMode(TouchActionEventArgs e)
		{
			var x = e.Location.X;
			var y = e.Location.Y;

			if (_lastTouchPositions.ContainsKey(e.Id))
			{
				var oldPos = _lastTouchPositions[e.Id];

				var dx = x - oldPos.X;
				var dy = y - oldPos.Y;
				var norm = Math.Sqrt(dx * dx + dy * dy);

				// Moves of 10 units or less are ignored without updating the stored position, so
				// small motions accumulate until they exceed it.
				if (e.Type == TouchActionType.Moved && norm > 10)
				{
					_lastTouchPositions[e.Id] = new Point(x, y);
					// Each step of the walk changes row or column by one from the touch's stored
					// cell, so each callback becomes one shift of the column or row under the
					// finger.
					await TileMarching(oldPos.X, oldPos.Y, x, y, async (r, c) =>
					{
						// Stops shifting mid-walk once a previous step solved the board.
						if (_isCompleted) return;

						int oldRow = _currentRows[e.Id];
						int oldCol = _currentCols[e.Id];

						if (r != oldRow)
						{
							int direction = r - oldRow;
							OnVerticalSwipe(c, direction);
						}
						else
						{
							int direction = c - oldCol;
							OnHorizontalSwipe(r, direction);
						}

						_currentRows[e.Id] = r;
						_currentCols[e.Id] = c;

						// Each step awaits its animation before the walk continues.
						await AnimateFrameTranslations();
					});
				}
			}

			if (e.Type == TouchActionType.Pressed)
			{
				_lastTouchPositions[e.Id] = new Point(x, y);
				GetRowCol(x, y, GameGrid.Width, GameGrid.Height, out int row, out int col);
				_currentRows[e.Id] = row;
				_currentCols[e.Id] = col;
			}
		}

		void GetRowCol(double xl, double yl, double width, double height, out int row, out int col)
		{
			// Maps a point to a cell, clamped to the board: size 4 on height 400, y 250 gives
			// (int)2.5 = 2; y -150 gives -1, clamped to 0.
			row = Math.Max(0, Math.Min((int)(_size * yl / height), _size - 1));
			col = Math.Max(0, Math.Min((int)(_size * xl / width), _size - 1));
		}

		async Task TileMarching(double x0, double y0, double x1, double y1, Func<int, int, Task> newPoint) 
			=> await TileMarching(x0, y0, x1, y1, GameGrid.Width, GameGrid.Height, newPoint);

		/// <summary>
		/// Visits cells from the start point's cell to the end point's cell one row or column step
		/// at a time, calling newPoint after each step but not for the start. While both differ, it
		/// steps the column when the cross product of the next boundary corner (nextCol, nextRow)
		/// with the motion vector exceeds 1, otherwise the row; then it finishes remaining rows,
		/// then remaining columns, each in the sign of its delta.
		/// </summary>
		async Task TileMarching(double x0, double y0, double x1, double y1, double width, double height, Func<int, int, Task> newPoint)
		{
			double deltaX = x1 - x0;
			double deltaY = y1 - y0;

			int signDeltaX = Math.Sign(deltaX);
			int signDeltaY = Math.Sign(deltaY);

			double tileWidth = width / _size;
			double tileHeight = height / _size;

			GetRowCol(x0, y0, width, height, out int row, out int col);
			GetRowCol(x1, y1, width, height, out int finalRow, out int finalCol);

			while (row != finalRow && col != finalCol)
			{
				// Boundary toward the target: the current cell's left or top edge when moving
				// back, otherwise its right or bottom edge.
				double nextCol = (finalCol < col ? col : col + 1) * tileWidth;
				double nextRow = (finalRow < row ? row : row + 1) * tileHeight;

				// |(v × u)| / (|v| |u|) = 0 <=> colinear <=> |(v × u)| / 2 = 0 => |(v × u)| = 0
				if (nextCol * deltaY - nextRow * deltaX > 1) col += signDeltaX;
				else row += signDeltaY;

				await newPoint(row, col);
			}

			while (row != finalRow)
			{
				row += signDeltaY;
				await newPoint(row, col);
			}

			while (col != finalCol)
			{
				col += signDeltaX;
				await newPoint(row, col);
			}
		}

		void OnHorizontalSwipe(int row, int direction)
		{
			// The stopwatch starts on the first shift of a round, not when the puzzle appears.
			if (!_time.IsRunning) 
				_time.Start();

			AppServices.Instance.Sound.PlayClick();

			// Each call counts as one move however many tiles the shift spans.
			_moveCount++;
			ShiftHorizontal(row, direction);
			CheckResult();
		}

		void OnVerticalSwipe(int col, int direction)
		{
			if (!_time.IsRunning)
				_time.Start();

			AppServices.Instance.Sound.PlayClick();

			_moveCount++;
			ShiftVertical(col, direction);
			CheckResult();
		}

		async Task AnimateFrameTranslations()
		{
			var tasks = new List<Task>();

			// With animations off the duration is 0, and TranslateTo still places the frames.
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

					double dx = x - frame.TranslationX;
					double dy = y - frame.TranslationY;

					double absDx = Math.Abs(dx);
					double absDy = Math.Abs(dy);

					// Frames already within 1 unit of their target are left alone.
					if (absDx > 1 || absDy > 1)
					{
						// A target more than half the board away makes the frame jump a full width
						// or height toward it first, so it slides the short way across the edge:
						// width 300, frame at 200, target 0 gives dx -200, a jump to -100 and a
						// slide right into view.
						if (absDx > GameGrid.Width / 2.0) frame.TranslationX += Math.Sign(dx) * GameGrid.Width;
						if (absDy > GameGrid.Height / 2.0) frame.TranslationY += Math.Sign(dy) * GameGrid.Height;

						tasks.Add(frame.TranslateTo(x, y, duration));
					}
				}
			}

			await Task.WhenAll(tasks.ToArray());

			// Snaps every frame to its exact cell after the animations.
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
					// Color depends on the tile's number, not its position, so it only needs
					// recomputing when the color mode changes.
					Color tileColor = neutralColor;
					var n = row * _size + col;
					var number = n + 1;

					if (_colorMode == Options.TorusGameColorModes.Grayscale)
					{
						// Grayscale blends linearly from dark for tile 1 to light for the last
						// tile; size 3, tile 5 has n 4 and t 0.5.
						var t = n / (double)((_size * _size) - 1);

						tileColor = new Color(
							(1 - t) * tileDarkColor.R + t * tileLightColor.R,
							(1 - t) * tileDarkColor.G + t * tileLightColor.G,
							(1 - t) * tileDarkColor.B + t * tileLightColor.B);
					}
					else if (_colorMode == Options.TorusGameColorModes.Insertion)
					{
						var row2 = n / _size;
						var col2 = n % _size;
						// Tiles outside the last row and column take their row index; the last row
						// except its corner takes _size-1, the last column _size, the corner
						// _size+1. Size 3 gives t 0, 0.25, 0.5, 0.75 and 1 for these groups.
						var n2 = (row2 == _size - 1 || col2 == _size - 1) ? ((col2 < _size - 1) ? (_size - 1) : ((row2 < _size - 1) ? _size : _size + 1)) : row2;
						var t = n2 / (double)(_size + 1);

						tileColor = new Color(
							(1 - t) * tileDarkColor.R + t * tileLightColor.R,
							(1 - t) * tileDarkColor.G + t * tileLightColor.G,
							(1 - t) * tileDarkColor.B + t * tileLightColor.B);
					}

					_gridFrames[row, col].BackgroundColor = tileColor;
					_gridNumbers[row, col].Text = number.ToString();
				}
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
			// Scans the whole board with no early exit; the result picks which of the claim and
			// give-up buttons is shown.
			bool completed = true;

			int n = 1;
			for (int row = 0; row < _size; row++)
				for (int col = 0; col < _size; col++)
				{
					if (_grid[row, col] != n) completed = false;
					n++;
				}

			ClaimButton.IsVisible = completed;
			GiveUpButton.IsVisible = !completed;
			ClaimButton.Text = Localization.Format(Localization.Get("Minigame9"), Localization.Pluralize("Star", _starReward));

			if (completed)
			{
				// Dims the board to show it is solved.
				GameGrid.Opacity = 0.7d;

				_time.Stop();
				var time = TimeSpan.FromMilliseconds(_time.ElapsedMilliseconds);
				// The elapsed time and move count are offered as a best time on the game thread.
				_app.TimeUpdater.SynchronizeWithGameThread(() => _app.Minigames.Torus.TrySetBestTime(_size, time, _moveCount));
				_isCompleted = true;

				var bestTime = _app.Minigames.Torus.GetBestTime(_size);

				if (bestTime != null)
				{
					var timeMs = (long) bestTime.Time;
					var moves = bestTime.Moves;

					// Scores go out only for the easy, medium and hard sizes, using the stored
					// best time and moves rather than this round's.
					if (_size == _app.Minigames.Torus.EasySize)
					{
						AppServices.Instance.GameServices.SubmitTorusPuzzleEasyScore(timeMs, moves, _app.Session);
					}
					else if (_size == _app.Minigames.Torus.MediumSize)
					{
						AppServices.Instance.GameServices.SubmitTorusPuzzleMediumScore(timeMs, moves, _app.Session);
					}
					else if (_size == _app.Minigames.Torus.HardSize)
					{
						AppServices.Instance.GameServices.SubmitTorusPuzzleHardScore(timeMs, moves, _app.Session);
					}
				}
			}
		}

		async void OnClaimClicked(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();

			// With restart enabled, a new round starts on the game thread and Restart credits the
			// stars; otherwise the popup is closed.
			if (_restartMode == Options.PuzzleRestartModes.Enabled) _app.TimeUpdater.SynchronizeWithGameThread(() => Restart());
			else await Popup.PopAsync(Navigation);
		}

		async void OnSettingsTapped(object sender, TouchActionEventArgs e)
		{
			if (e.Type == TouchActionType.Released)
			{
				AppServices.Instance.Sound.PlayClick();
				// The settings popup gets a callback that rereads the options and recolors the
				// tiles.
				await Popup.TryPush(Navigation, new TorusGameSettings(_app, () => { UpdateOptions(); UpdateNumbers(); }));
			}
		}

		async void OnGiveUpClicked(object sender, EventArgs e)
		{
			AppServices.Instance.Sound.PlayClick();

			var popup = GenericPopup.CreateConfirmation(_app);
			popup.Title = Localization.Get("Minigame2");
			popup.Message2 = Localization.Get("Minigame8");
			popup.Button3Label = Localization.Get("MinigameRestart");
			// Button 1 closes the game and button 3 starts a new round; giving up leaves
			// _isCompleted false, so no stars are credited.
			popup.Button1ActionAsync += async () => { await Popup.PopAsync(Navigation); };
			popup.Button3Action += () => Restart();
			await Popup.TryPush(Navigation, popup);
		}

		void UpdateTime()
		{
			Minigame.BestTime bestTime = null;

			// Runs on a timer thread: the best time is read through the game thread and the labels
			// are set on the main thread.
			_app.TimeUpdater.SynchronizeWithGameThread(() => bestTime = _app.Minigames.Torus.GetBestTime(_size));

			Device.BeginInvokeOnMainThread(() =>
			{
				TimeLabel.Text = Minigame.GetTimeString(_time);
				BestTimeLabel.Text = bestTime != null ? Minigame.GetTimeString(bestTime.Time) : "-";
			});
		}

		void UpdateOptions()
		{
			// Options are copied through the game thread; input, animation, colors and the claim
			// button read these copies.
			_app.TimeUpdater.SynchronizeWithGameThread(() => 
			{
				_colorMode = _app.Options.TorusGameColorMode;
				_freeControlMode = _app.Options.TorusFreeControlMode;
				_animationMode = _app.Options.TorusGameAnimationMode;
				_restartMode = _app.Options.TorusGameRestartMode;
			});
		}
	}
}
