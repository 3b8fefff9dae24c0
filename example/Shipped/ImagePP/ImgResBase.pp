# Base level: every probe and application.
<Gain>
Value <40>
Steps <0 10 20 30>
