#!/bin/sh
# Stand-in for the flow meter, a serial device: makes a pseudo-terminal at PORT with socat and
# prints PRINTOUT_FILE's text followed by the end marker, character 26, once a second until it
# is stopped. Usage: flowmeter.sh PORT PRINTOUT_FILE
if [ "$1" = "--print" ]; then
    while :; do
        # Stops when socat is gone and the write fails.
        cat "$2" && printf '\032' || exit
        sleep 1
    done
fi
exec socat PTY,link="$1",raw,echo=0 EXEC:"$0 --print $2"
