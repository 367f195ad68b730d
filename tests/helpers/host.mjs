// Test helper: starts the WordPress host stand-in (stubs/WpHost, already built) on a free port with a
// fresh data folder, and opens pages in headless Chromium through playwright-core.
import { spawn } from 'node:child_process';
import { mkdtempSync, rmSync } from 'node:fs';
import { tmpdir } from 'node:os';
import { join, dirname } from 'node:path';
import { fileURLToPath } from 'node:url';
import { chromium } from 'playwright-core';
import assert from 'node:assert/strict';

const root = join(dirname(fileURLToPath(import.meta.url)), '..', '..');

export async function startHost() {
  const dataDir = mkdtempSync(join(tmpdir(), 'wphost-'));
  const proc = spawn('dotnet', ['stubs/WpHost/bin/Debug/net10.0/WpHost.dll', '--Port', '0', '--Data', dataDir],
    { cwd: root, stdio: ['ignore', 'pipe', 'pipe'] });
  let stderr = '';
  proc.stderr.on('data', (d) => { stderr += d; });
  const url = await new Promise((resolve, reject) => {
    let out = '';
    proc.stdout.on('data', (d) => {
      out += d;
      const m = /TelteTix admin page: (\S+)/.exec(out);
      if (m) resolve(m[1]);
    });
    proc.on('exit', (code) => reject(new Error(`WpHost exited (${code}): ${stderr}`)));
  });
  const stop = async () => {
    if (proc.exitCode === null) {
      const exited = new Promise((r) => proc.once('exit', r));
      proc.kill();
      await exited;
    }
    rmSync(dataDir, { recursive: true, force: true });
  };
  return { url, dataDir, stop };
}

export async function openPage(url) {
  const browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    headless: true,
    args: ['--no-sandbox', '--disable-gpu', '--disable-quic', '--no-first-run', '--disable-background-networking',
      '--disable-component-update', '--disable-sync'],
  });
  const page = await browser.newPage();
  const errors = [];
  page.on('pageerror', (e) => errors.push(e.message));
  // script errors only: the plug-in's CSS names fonts and images on outside hosts, which do not load here
  page.on('console', (m) => { if (m.type() === 'error' && !m.text().startsWith('Failed to load resource')) errors.push(m.text()); });
  await page.goto(url);
  return { browser, page, errors };
}

// The host with its admin page open in Chromium, for one test file: { host, page, errors, close() }.
export async function openAdmin() {
  const host = await startHost();
  const { browser, page, errors } = await openPage(host.url);
  return { host, page, errors, close: async () => { await browser.close(); await host.stop(); } };
}

// Waits up to 5 s for fn() to hold, then asserts it.
export async function until(fn) {
  for (let i = 0; i < 50 && !fn(); i++) await new Promise((r) => setTimeout(r, 100));
  assert.ok(fn(), String(fn));
}
