<Gray>
  Curve < 0 64 128 255 >
