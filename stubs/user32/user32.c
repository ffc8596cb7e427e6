/* Stand-in for Windows input (user32.dll), which Linux lacks: the two functions that the mod's
 * KeyInput polls, answered from a key table and a cursor position that stubs/GameHost sets.
 * The build compiles it with gcc into a shared object named user32.dll. */

static short keys[256];
static int cursor_x, cursor_y;

/* The high bit (0x8000) is set while the key or mouse button is held. */
short GetAsyncKeyState(int vk)
{
    return keys[vk & 0xFF];
}

/* Fills a POINT { int X; int Y; } with screen coordinates, origin at the top-left. */
int GetCursorPos(int *point)
{
    point[0] = cursor_x;
    point[1] = cursor_y;
    return 1;
}

/* For the host: a key held (down != 0) or let go; the left mouse button is key 0x01. */
void SetKey(int vk, int down)
{
    keys[vk & 0xFF] = down ? (short)0x8000 : 0;
}

/* For the host: moves the cursor. */
void SetCursorPos(int x, int y)
{
    cursor_x = x;
    cursor_y = y;
}
