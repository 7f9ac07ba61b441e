-- Drawing plugin sample. The whole script runs on every live view paint and on
-- every saved image (snap, AVI frame), so it draws one frame's overlay each time.

SetOverlayEnabled(true)          -- false: live view only, nothing in saved images
EnabledRelativeCoordinates()     -- coordinates below are image pixels

local w, h = DataWidth(), DataHeight()
if w > 0 and h > 0 then
    -- crosshair and circle in the image centre
    SetColor(255, 0, 0)
    SetLineWidth(2)
    DrawLine(w / 2, 0, w / 2, h)
    DrawLine(0, h / 2, w, h / 2)
    DrawCircle(w / 2 - 30, h / 2 - 30, 60, 60)

    -- frame and a half-transparent box for the text
    SetColor(0, 255, 0)
    DrawRectangle(10, 10, w - 20, h - 20)
    SetColor(0, 0, 128)
    SetAlpha(0.5)
    DrawFilledRectangle(20, 20, 260, 30)
    SetAlpha(1)

    -- pixel under the centre of the newest frame (component 0 blue, 1 green, 2 red)
    local cx, cy = w // 2, h // 2
    SetColor(255, 255, 0)
    SetFont("Arial", 14)
    DrawText(string.format("centre R=%d G=%d B=%d", ReadPixel(cx, cy, 2), ReadPixel(cx, cy, 1), ReadPixel(cx, cy, 0)), 26, 24)
end

-- a dot at the mouse, magenta while the left button is down; "Hi" while H is held
local mx, my = RelativeFromAbsoluteX(MouseX()), RelativeFromAbsoluteY(MouseY())
if MouseDown(1) then SetColor(255, 0, 255) else SetColor(255, 255, 255) end
DrawFilledCircle(mx - 5, my - 5, 10, 10)
if KeyDown(72) then
    DrawText("Hi", mx + 8, my - 8)
end
