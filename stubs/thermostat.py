# Stand-in thermostat for BBThermostatSensor: the real device can't be had here.
# Usage: python3 stubs/thermostat.py PORT READINGS.json  (listens on 127.0.0.1 only)
# GET /tstat/ answers with the whole readings object, /tstat/humidity and /tstat/model with one
# field each; the file is read again at every request, so an edit shows at the next poll.
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Thermostat(BaseHTTPRequestHandler):
    def do_GET(self):
        with open(sys.argv[2]) as f:
            readings = json.load(f)
        answers = {
            "/tstat/": readings,
            "/tstat/humidity": {"humidity": readings["humidity"]},
            "/tstat/model": {"model": readings["model"]},
        }
        if self.path not in answers:
            self.send_error(404)
            return
        body = json.dumps(answers[self.path]).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Thermostat).serve_forever()
