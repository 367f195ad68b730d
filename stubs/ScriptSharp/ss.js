// Stand-in for the Script# runtime: the helpers that the compiled script (bin/TelteTix.js) calls through `ss`.
(function () {
  var months = ["January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"];
  var days = ["Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday"];
  window.ss = {
    // string.Format: {n} replaced by the n-th argument (null as ""), {{ and }} unescaped
    format: function (fmt) {
      var args = Array.prototype.slice.call(arguments, 1);
      return fmt.replace(/\{\{|\}\}|\{(\d+)\}/g, function (m, n) {
        if (m === "{{") return "{";
        if (m === "}}") return "}";
        var v = args[+n];
        return v == null ? "" : String(v);
      });
    },
    // Date.Format: "d" is M/d/yyyy, "D" the long date, e.g. Monday, December 14, 2026
    formatDate: function (d, f) {
      if (f === "D") return days[d.getDay()] + ", " + months[d.getMonth()] + " " + d.getDate() + ", " + d.getFullYear();
      return (d.getMonth() + 1) + "/" + d.getDate() + "/" + d.getFullYear();
    },
    // new Dictionary(key1, value1, key2, value2, ...)
    dict: function () {
      var o = {};
      for (var i = 0; i + 1 < arguments.length; i += 2) o[arguments[i]] = arguments[i + 1];
      return o;
    },
    keyCount: function (o) { return Object.keys(o).length; },
    keyExists: function (o, k) { return Object.prototype.hasOwnProperty.call(o, k); },
    remove: function (a, item) {
      var i = a.indexOf(item);
      if (i < 0) return false;
      a.splice(i, 1);
      return true;
    },
    extract: function (a, index, count) { return count === undefined ? a.slice(index) : a.slice(index, index + count); },
    compareStrings: function (a, b) {
      if (a === b) return 0;
      if (a == null) return -1;
      if (b == null) return 1;
      return a < b ? -1 : 1;
    },
    isNullOrEmpty: function (s) { return s == null || s.length === 0; },
    assert: function (cond, msg) { if (!cond) console.error("Assert failed: " + msg); },
    bind: function (o, name) { return o[name].bind(o); }
  };
})();
