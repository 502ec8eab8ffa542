/*
 * Shows an animated pet in a borderless, always-on-top window that sits on the Windows taskbar.
 * The constructor places the window and starts RunLoop without awaiting it. RunLoop first plays an
 * intro in which a door shrinks and a speech panel is shown, then calls UpdatePet and Invalidate
 * on every 150 ms timer tick. UpdatePet moves the window through a small state machine, and
 * OnPaint draws whatever the current state and door width call for. Clicks, TogglePause and
 * CambiarMascota change that shared state from outside the loop; CambiarMascota cancels the
 * running loop and starts a new intro.
 */
namespace TaskbarPet
{
    public class PetForm : Form
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, IntPtr min, IntPtr max);
        public AppContext.Datos CurrentPet { get; set; }
        /// <summary>
        /// Horizontal heading: 1 moves right and -1 moves left. OnPaint also mirrors the sprite
        /// when this is -1.
        /// </summary>
        private int _direction = 1;
        private int petSize = 100;
        private PetState _state;
        private int _clickCount = 0;
        private bool _isPaused = false;
        /// <summary>
        /// Width in pixels of the brown door drawn over the pet during the intro. RunLoop shrinks
        /// it toward zero.
        /// </summary>
        private float _doorWidth = 100f;
        private PetAnimator? _animator;
        private CancellationTokenSource _cts = new();
        private PeriodicTimer? _timer;
        private readonly Random _random = new();
        /// <summary>
        /// Vertical speed in pixels per tick while jumping. A negative value moves the window up.
        /// </summary>
        private float _velocityY = 0;
        private const float _gravity = 1.2f;
        private const float _jumpForce = -15f;
        /// <summary>
        /// The window's Top value when the pet stands on the taskbar. Jumps land here.
        /// </summary>
        private int _floorLevel = 0;
        private System.ComponentModel.IContainer components;

        private enum PetState
        {
            /// <summary>
            /// Entering is the default value of _state, so a new form starts in the intro.
            /// </summary>
            Entering = 0,
            Standing = 1,
            Walking = 2,
            Jumping = 3,
            RunningAway = 4,
            Hidden = 5,
        }

        public PetForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.BackColor = Color.Black;
            // Any pixel painted pure black becomes see-through. This includes the unpainted
            // background and any pure-black sprite pixels.
            this.TransparencyKey = Color.Black;
            this.Size = new Size(petSize, petSize);
            this.DoubleBuffered = true;
            this.Icon = new Form1().Icon;
            if (CurrentPet == null)
            {
                // Falls back to a fixed sprite set when no pet data is available.
                _animator = new PetAnimator("Triceratop", 4, 4);
            }
            else
            {
                _animator = new PetAnimator(CurrentPet.Mascota, 4, 4);
            }
            PositionOnTaskbar();
            _timer = new PeriodicTimer(TimeSpan.FromMilliseconds(150));
            this.Click += (s, e) => HandleClick();
            IntPtr taskbarHandle = NativeMethods.FindWindow("Shell_TrayWnd", null);
            if (NativeMethods.GetWindowRect(taskbarHandle, out var rect))
            {

                // Places the window's bottom edge on the taskbar's top edge.
                _floorLevel = rect.Top - this.Height;
            }
            this.Top = _floorLevel;
            try
            {

                // Passing -1 for both sizes asks Windows to trim the process working set. Any
                // failure is ignored.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
            }
            catch { }
            RunLoop();
        }

        private async Task RunLoop()
        {
            var token = _cts.Token;
            // The window is enlarged during the intro so the 455-pixel-wide speech panel drawn to
            // the right of the pet fits inside it.
            this.Width = petSize + 860;
            this.Height = petSize + 400;
            // --- FASE 1: DESAPARECE LA PUERTA ---
            while (_doorWidth > 0)
            {
                // Starting from 100, the door reaches 0 after 25 steps, about 1.25 seconds at 50
                // ms per step.
                _doorWidth -= 4;   // Velocidad a la que desaparece la puerta
                Invalidate();
                await Task.Delay(50, token);
            }

            // --- FASE 2: TIEMPO DE TRANSICIÓN ---
            await Task.Delay(7500, token);
            // Returns the window to sprite size for normal play.
            this.Width = petSize;
            this.Height = petSize;
            
            _state = PetState.Walking;
            _animator!.SetClip(PetAnimator.Clips.Walking);
            try
            {
                // CambiarMascota cancels this loop's token, which ends the previous loop at its next
                // wait, in any phase, before the new loop starts ticking.
                while (await _timer!.WaitForNextTickAsync(token))
                {
                    // While paused or hidden the timer keeps ticking, but the pet neither moves
                    // nor animates.
                    if (!_isPaused && _state != PetState.Hidden)
                    {
                        UpdatePet();
                        Invalidate();
                    }
                }
            }
            catch (OperationCanceledException) { } // Salida limpia
        }

        private void UpdatePet()
        {
            _animator!.AdvanceFrame();

            switch (_state)
            {
                case PetState.Walking:
                    // Each 150 ms tick moves the pet 4 pixels, about 27 pixels per second.
                    this.Left += (4 * _direction);
                    // At either screen edge the heading is forced inward, so the pet turns around
                    // instead of leaving the screen.
                    if (this.Left <= 0 || this.Left >= Screen.PrimaryScreen!.Bounds.Width - petSize) _direction = this.Left <= 0 ? 1 : -1;
                    // action falls in 0..99. A value of 99 (1% per tick) starts a jump. A value of
                    // 97 or 98 (2%) stops the pet, but only if it is on the floor.
                    int action = _random.Next(0, 100);
                    if (action > 98) PerformJump();
                    else if (action > 96 && this.Top >= _floorLevel) { this.Top = _floorLevel; _velocityY = 0; _state = PetState.Standing; }
                    break;

                case PetState.Standing:
                    // The Idle clip is set again on every Standing tick. A draw above 90 (9% per
                    // tick) resumes walking.
                    _animator!.SetClip(PetAnimator.Clips.Idle);
                    if (_random.Next(0, 100) > 90) { _state = PetState.Walking; _animator.SetClip(PetAnimator.Clips.Walking); }
                    break;
                case PetState.Jumping:
                    // From -15 the speed rises by 1.2 each tick, so the window climbs for 12 ticks
                    // and then falls. The truncating cast drops fractions, for example -13.8 moves
                    // 13 pixels.
                    _velocityY += _gravity;
                    this.Top += (int)_velocityY;
                    // Drifts sideways during the jump without the edge check used for walking.
                    this.Left += (2 * _direction);

                    if (this.Top >= _floorLevel) 
                    { 
                        // Snaps to the floor so an overshoot from the last fall step does not
                        // leave the pet below the taskbar line.
                        this.Top = _floorLevel; 
                        _velocityY = 0; 
                        _state = PetState.Standing; 
                        _animator!.SetClip(PetAnimator.Clips.Idle); 
                    }
                    break;

                case PetState.RunningAway:
                    // Three times the walking speed, with the same bounce at the screen edges.
                    this.Left += (12 * _direction);
                    if (this.Left <= 0 || this.Left >= Screen.PrimaryScreen!.Bounds.Width - petSize) _direction = this.Left <= 0 ? 1 : -1;
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Nearest-neighbour scaling keeps the sprite pixels sharp instead of blurred.
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

            if (_state == PetState.Entering)
            {
                // The sprite is drawn first so the door rectangle covers it. As _doorWidth falls,
                // the pet is revealed from its right edge.
                _animator!.DrawFrame(e.Graphics, new Rectangle(0, 0, petSize, petSize), false);
                e.Graphics.FillRectangle(Brushes.Brown, 0, 0, _doorWidth, petSize);
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                // The panel colour is near black but not pure black, so the transparency key does
                // not erase it.
                using (SolidBrush overlayBrush = new SolidBrush(Color.FromArgb(200, 15, 15, 15)))
                {
                // Lo pegamos a la derecha de la mascota con un pequeño margen
                e.Graphics.FillRectangle(overlayBrush, petSize, 5, 455, 210);
                }
                using (Font fontTitle = new Font("Segoe UI Emoji", 8, FontStyle.Bold))
                using (Font fontName = new Font("Segoe UI", 9, FontStyle.Bold)) // Fuente más grande para el nombre
                using (Font fontNormal = new Font("Segoe UI", 8, FontStyle.Regular))
                using (Font fontSmall = new Font("Segoe UI", 7, FontStyle.Bold))
                using (SolidBrush textBrush = new SolidBrush(Color.White))
                using (SolidBrush nameBrush = new SolidBrush(Color.FromArgb(255, 215, 0))) // Dorado
                using (SolidBrush actionBrush = new SolidBrush(Color.FromArgb(0, 255, 150)))
                {
                    int textX = petSize + 10; // Lo pegamos a la izquierda

                    if (CurrentPet != null && !string.IsNullOrEmpty(CurrentPet.NombreMascota))
                    {
                        // --- FORMATO CON DATOS PERSONALIZADOS ---
                        e.Graphics.DrawString($"Hola, soy {CurrentPet.NombreMascota}.", fontName, textBrush, textX, 8);
                        e.Graphics.DrawString("Fui adoptado por:", fontNormal, textBrush, textX, 38);
                        e.Graphics.DrawString($"{CurrentPet.NombreCompleto}\n{CurrentPet.Correo}", fontName, nameBrush, textX, 68);
                    }
                    else
                    {
                        // --- FORMATO DEMO (SI NO HAY LOGIN) ---
                        e.Graphics.DrawString("Hola, aún no tengo nombre.", fontName, textBrush, textX, 8);
                        e.Graphics.DrawString("Deseo ser adoptado", fontNormal, textBrush, textX, 38);
                        e.Graphics.DrawString("¿Quieres adoptarme?\nPrometo portarme bien ❤", fontTitle, nameBrush, textX, 68);
                    }
                    e.Graphics.DrawString("Si te interesa adoptar alguno de mis amigos,\nescribe a: contacto@adopciones.example", fontSmall, actionBrush, textX, 128);
                    // Returns early so the intro frame is not drawn a second time by the normal
                    // path below.
                    return;
                }
            }
            // Draws nothing while Hidden, so the window shows only transparent background.
            if (_state != PetState.Hidden)
            {

                bool flipIt = _direction == -1;
                _animator!.DrawFrame(e.Graphics, new Rectangle(0, 0, petSize, petSize), flipIt);
            }
        }

        private void HandleClick()
        {
            _clickCount++;
            // The fifth click makes the pet run away. Clicks 1 to 4 jump, which only works while
            // walking or standing. The count is reset only when RunAway finishes.
            if (_clickCount == 5) RunAway();
            else PerformJump();
        }

        public async Task Huir()
        {
            await RunAway();
        }

        private async Task RunAway()
        {
            _state = PetState.RunningAway;
            _animator!.SetClip(PetAnimator.Clips.Run);
            // Runs for 3 seconds, stays hidden for 2, then reappears at the taskbar centre.
            // UpdatePet ignores Hidden, so the window does not move while it is out of sight.
            await Task.Delay(3000);
            this.Hide();
            _state = PetState.Hidden;
            await Task.Delay(2000);
            PositionOnTaskbar();
            this.Show();
            _state = PetState.Walking;
            _animator.SetClip(PetAnimator.Clips.Walking);
            _clickCount = 0;
        }

        private void PerformJump()
        {
            // Jumps are ignored while already jumping, running away, hidden or entering.
            if (_state == PetState.Walking || _state == PetState.Standing)
            {
                _state = PetState.Jumping;
                _velocityY = _jumpForce;
                _animator!.SetClip(PetAnimator.Clips.Jump);
            }
        }

        public void TogglePause(bool paused)
        {
            _isPaused = paused;
            // On resume the pet is placed back on the taskbar because it may have moved or the
            // taskbar may have changed.
            if (paused) this.Hide(); else { this.Show(); PositionOnTaskbar(); }
        }

        private void PositionOnTaskbar()
        {
            IntPtr taskbarHandle = NativeMethods.FindWindow("Shell_TrayWnd", null);
            if (NativeMethods.GetWindowRect(taskbarHandle, out var rect))
            {
                // The floor is recalculated from the current window height. Example: taskbar Top
                // 1040 and Height 100 give a floor of 940.
                _floorLevel = rect.Top - this.Height;
                this.Top = _floorLevel;
               
                // The window's left edge, not its centre, goes to the taskbar's horizontal
                // midpoint. For a taskbar from 0 to 1920 that is 960.
                this.Left = (rect.Left + rect.Right) / 2;
            }
        }

        public void CambiarMascota(AppContext.Datos mascota)
        {
            this.CurrentPet = mascota; // 1. Guardar nueva mascota

            // 2. Liberar memoria de la versión anterior
            if (_animator != null) _animator.Dispose();
            _animator = new PetAnimator(mascota.Mascota, 4, 4);
            // The old loop captured the old token when it started, so cancelling before the source
            // is replaced is what stops that loop.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            // Resetting to Entering with a full-width door makes the new pet play the intro again.
            _state = PetState.Entering;
            _doorWidth = petSize;
            _clickCount = 0;
            _direction = 1;
            _velocityY = 0;

            // 4. Posicionar
            this.Top = 50;
            this.Left = 50;

            RunLoop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "PetForm";
        }
    }
}
